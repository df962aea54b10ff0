/*
 * While the player bus part named "bodyFront" stays in this trigger, checks that it faces more
 * than 90 degrees away from the Front child's rotation and sits slightly behind that child's
 * facing, with a dot product between -0.4 and -0.1. When both hold, it calls checkRedLight on the
 * parent's TrafficLightsEU, possibly on many physics steps in a row.
 */
using UnityEngine;

public class LightViolation : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    void OnTriggerEnter(Collider other)
    {
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("PlayerBus"))
        {
            if (other.gameObject.name.Equals("bodyFront"))
            {
                Transform tf = transform.FindChild("Front");
                float anglediff = getAngleDiff(tf, other.gameObject.transform);

                if (anglediff <= 90) {
                    return;
                }
                   
                Vector3 dirpref = (other.gameObject.transform.position - tf.position).normalized;
                float dotp = Vector3.Dot(dirpref, tf.forward);

                if (dotp < -0.1f && dotp > -0.4f) {
                    transform.parent.GetComponent<TrafficLightsEU>().checkRedLight();
                }
            }
        }
    }

    private float getAngleDiff(Transform t1, Transform t2)
    {
        return Quaternion.Angle(t1.rotation, t2.rotation);
    }
}
