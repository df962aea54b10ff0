/*
 * A trigger zone that asks GameManager to check the player bus against maxSpeed. It checks once on
 * entry and then every 5 seconds while the bus stays inside. checkTime also delays the first stay
 * check until 1 second after entry.
 */
using UnityEngine;

public class SpeedLimitManager : MonoBehaviour {

    public int maxSpeed;
    float checkTime;

    // Use this for initialization
    void Start () {
        checkTime = 0;
    }
    
    // Update is called once per frame
    void Update () {
    }

    void OnTriggerEnter(Collider other) {
        if(other.gameObject.CompareTag("PlayerBus"))
        {
            GameManager.ins.checkSpeedViolation(maxSpeed);
            checkTime = Time.time + 1.0f;
        }
    }

    void OnTriggerStay(Collider other) {
        if (checkTime > Time.time) return;
        if(other.gameObject.CompareTag("PlayerBus"))
        {
            GameManager.ins.checkSpeedViolation(maxSpeed);
            checkTime = Time.time + 5.0f;
        }
    }
}
