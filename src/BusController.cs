/*
 * Drives the bus along its z axis from flags that other code sets through the small setter
 * methods, and turns the front wheels to match the steering value. FixedUpdate rewrites only
 * velocity.z each physics step, Update reads phone tilt when steering control is 0, and Next
 * cycles the enabled camera and hands it to GameManager. Collisions pass the collider to
 * GameManager with 35 damage each and clear it on exit.
 */
using UnityEngine;

public class BusController : MonoBehaviour {

    public Camera[] cameras;
    private const float TopSpeed = 100.0f;
    private const float Acceleration = 15.0f;
    private const float BrakeForce = 40.0f;
    private const float RollingDrag = 10.0f;

    private int cameraIndex;
    private int gear = 1;
    private bool accel;
    private bool brake;
    private float steer;
    private int steeringControl;
    private float steeringSensitivity = 1.0f;
    private Transform frontWheelL;
    private Transform frontWheelR;

	// Use this for initialization
	void Start () {
        frontWheelL = transform.FindChild("FrontWheelL");
        frontWheelR = transform.FindChild("FrontWheelR");

        for (int i = 0; i < cameras.Length; i++)
        {
            cameras[i].enabled = false;
        }

        // Starting one before wrap-around makes the Next call below enable camera 0 first, so the
        // array needs at least one camera.
        cameraIndex = cameras.Length - 1;
        Next();
	}

	// Update is called once per frame
	void Update () {
        if (steeringControl == 0)
        {
            steer = Input.acceleration.x * steeringSensitivity;
        }

        // Wheel yaw is 30 degrees per unit of steer and is not clamped here: tilt 0.5 with
        // sensitivity 2 gives 30 degrees.
        frontWheelL.localEulerAngles = new Vector3(0, steer * 30.0f, 0);
        frontWheelR.localEulerAngles = new Vector3(0, steer * 30.0f, 0);
	}

    void FixedUpdate()
    {
        Vector3 velocity = rigidbody.velocity;

        if (accel)
        {
            // gear scales the push, so gear -1 accelerates toward -TopSpeed, and the clamp keeps
            // velocity.z within ±100.
            velocity.z = Mathf.Clamp(velocity.z + gear * Acceleration * Time.deltaTime, -TopSpeed, TopSpeed);
        }
        else
        {
            // Without gas the speed eases toward 0 by 40 per second when braking or 10 when
            // coasting, and MoveTowards stops at 0 instead of reversing.
            velocity.z = Mathf.MoveTowards(velocity.z, 0, (brake ? BrakeForce : RollingDrag) * Time.deltaTime);
        }

        rigidbody.velocity = velocity;
    }

    void startAccel()
    {
        accel = true;
    }

    void stopAccel()
    {
        accel = false;
    }

    void startBrake()
    {
        brake = true;
    }

    void stopBrake()
    {
        brake = false;
    }

    void setGear(int g)
    {
        gear = g;
    }

    void setButtonSteer(float s)
    {
        steer = s;
    }

    void setSteeringControl(int sc)
    {
        steeringControl = sc;
    }

    void updateSteeringSensitivity()
    {
        steeringSensitivity = PlayerPrefs.GetFloat("SteeringSensitivity", 1.0f);
    }

    /// Switch to the next camera of the bus
    void Next()
    {
        cameras[cameraIndex].enabled = false;

        cameraIndex++;
        if (cameraIndex >= cameras.Length)
            cameraIndex = 0;

        cameras[cameraIndex].enabled = true;
        GameManager.ins.setCamera(cameras[cameraIndex]);
    }

    void OnCollisionEnter(Collision collision)
    {
        GameManager.ins.setCollider(collision.collider);
        GameManager.ins.giveDamage(35.0f);
    }

    void OnCollisionExit(Collision collision)
    {
        GameManager.ins.resetCollider();
    }
}
