/*
 * Keeps a separately spawned rear section of an articulated bus following a mount transform on the
 * front, and brakes with a warning when the two sections bend too far apart. Start creates the
 * rear body and moves the lamps onto it. Update then pulls its position toward the mount each
 * frame, and its rotation at a rate that grows with GameManager's speed.
 */
using UnityEngine;

public class ArticulatedBus : MonoBehaviour {

    public Rigidbody rb;
    public Transform rearBodyPrefab;
    public Transform rearBodyPosition;

    private Transform rearBody;
    private Transform brakeLampL;
    private Transform brakeLampR;
    private Transform signalLampL;
    private Transform signalLampR;
    private Transform brakeLampL2;
    private Transform brakeLampR2;
    private Transform signalLampL2;
    private Transform signalLampR2;
    private Transform reverseLampL;
    private Transform reverseLampR;

	// Use this for initialization
	void Start () {
        // The rear body has no parent, so Update must drive its position and rotation by hand.
        rearBody = Instantiate(rearBodyPrefab, rearBodyPosition.position, rearBodyPosition.rotation) as Transform;

        /// [Lights]        
        brakeLampL = transform.FindChild("Blinkers").FindChild("BrakeLampL");
        brakeLampR = transform.FindChild("Blinkers").FindChild("BrakeLampR");
        signalLampL = transform.FindChild("Blinkers").FindChild("SignalLampL");
        signalLampR = transform.FindChild("Blinkers").FindChild("SignalLampR");

        brakeLampL2 = transform.FindChild("Blinkers").FindChild("BrakeLampL2");
        brakeLampR2 = transform.FindChild("Blinkers").FindChild("BrakeLampR2");
        signalLampL2 = transform.FindChild("Blinkers").FindChild("SignalLampL2");
        signalLampR2 = transform.FindChild("Blinkers").FindChild("SignalLampR2");

        reverseLampL = transform.FindChild("Blinkers").FindChild("ReverseLampL");
        reverseLampR = transform.FindChild("Blinkers").FindChild("ReverseLampR");

        // Reparented lamps then move with the rear section, keeping their current world positions.
        brakeLampL.SetParent(rearBody);
        brakeLampR.SetParent(rearBody);
        brakeLampL2.SetParent(rearBody);
        brakeLampR2.SetParent(rearBody);
        signalLampL.SetParent(rearBody);
        signalLampR.SetParent(rearBody);
        signalLampL2.SetParent(rearBody);
        signalLampR2.SetParent(rearBody);

        reverseLampL.SetParent(rearBody);
        reverseLampR.SetParent(rearBody);
    }
	
	// Update is called once per frame
	void Update () {
        if (GameManager.ins == null)
        {
            rearBody.rigidbody.transform.position = Vector3.Lerp(rearBody.rigidbody.transform.position, rearBodyPosition.position, 60.0f * Time.deltaTime);
            rearBody.rigidbody.transform.rotation = Quaternion.Slerp(rearBody.rigidbody.transform.rotation, rearBodyPosition.rotation, 60.0f * Time.deltaTime);
            return;
        }

        float spd = GameManager.ins.getSpeed();
        // Lerp clamps its factor to 1, so at 60 frames per second or fewer the rear section lands
        // exactly on the mount's position.
        rearBody.rigidbody.transform.position = Vector3.Lerp(rearBody.rigidbody.transform.position, rearBodyPosition.position, 60.0f * Time.deltaTime);

        bool bBrake = false;
        // At speed 30 the rotation factor is 0.9 times deltaTime, so the rear section swings into
        // line gradually, and not at all at speed 1 or below.
        if (spd > 1)
        { 
            rearBody.rigidbody.transform.rotation = Quaternion.Slerp(rearBody.rigidbody.transform.rotation, rearBodyPosition.rotation, spd * 0.03f * Time.deltaTime);
        }

        // With gear below 1 the sections may differ by 50 degrees, otherwise by 70. bBrake keeps
        // the correction below from also running.
        if (GameManager.ins.getGear() < 1 && getAngleDiff(rearBody.rigidbody.transform,
            rearBodyPosition) > 50 && spd > 3)
        {
            GameManager.ins.startBrake();
            WarningTextManager.ins.printMessage("Trailer lock!");
            bBrake = true;
        }
        else
        if (GameManager.ins.getGear() > 0 && getAngleDiff(rearBody.rigidbody.transform,
            rearBodyPosition) > 70 && spd > 3)
        {
            GameManager.ins.startBrake();
            WarningTextManager.ins.printMessage("Trailer lock!");
            bBrake = true;
        }


        /// Re-position the bus when steering
        if (GameManager.ins.getGear() < 1 && 
            getAngleDiff(rearBody.rigidbody.transform,
               rearBodyPosition) > 5 && spd > 2 && !bBrake)
        {
            // The yaw step is 10 degrees per second, with its sign set by the signed difference
            // between the two yaws. The rear body also slides toward its own left at 20 units per
            // second.
            if (Mathf.DeltaAngle(rearBody.rigidbody.transform.eulerAngles.y, rearBodyPosition.transform.eulerAngles.y) > 0)
            {
                rearBody.rigidbody.transform.eulerAngles += new Vector3(0, -10 * Time.deltaTime, 0);
            }
            else
            {
                rearBody.rigidbody.transform.eulerAngles += new Vector3(0, 10 * Time.deltaTime, 0);
            }
            rearBody.rigidbody.transform.position += rearBody.rigidbody.transform.right * -20 * Time.deltaTime;
        }
        
    }

    /// <summary>
    /// Quaternion.Angle gives 0 to 180 degrees of full rotation difference, counting pitch and roll
    /// as well as yaw.
    /// </summary>
    private float getAngleDiff(Transform t1, Transform t2)
    {
        return Quaternion.Angle(t1.rotation, t2.rotation);
    }

    void FixedUpdate()
    {
    }
}
