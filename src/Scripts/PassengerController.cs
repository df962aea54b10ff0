/*
 * Drives one passenger's heading and the "Speed" float on its Animator. Start picks a random
 * starting Speed, and Update turns walking passengers around at random intervals. Callers can
 * steer the passenger toward a target each frame, send it off sideways after unloading, or switch
 * it between walking and idle. sleep and wake toggle the collider and kinematic flag on a separate
 * body transform.
 */
using UnityEngine;

public class PassengerController : MonoBehaviour {

    private Animator anim;
    public Transform rigidBodyTransform;
    public bool startWalking;
    float turnTime;

    // Use this for initialization
    void Start () {
        anim = GetComponent<Animator>();
        // The first turnaround falls 60 to 180 seconds after Start, but Update only checks it
        // while startWalking is set.
        turnTime = Time.time + Random.Range (60.0f, 180.0f);
        // Integer Random.Range excludes its maximum, so ind is 1 or 2, splitting non-walking
        // passengers evenly between Speed 0 and 0.5.
        int ind = Random.Range (1, 3);
        if (startWalking) anim.SetFloat("Speed",1);
        else if (ind == 1) anim.SetFloat("Speed",0);
        else if (ind == 2) anim.SetFloat("Speed",0.5f);
    }
    
    // Update is called once per frame
    void Update () {
        if (startWalking) {
            if (turnTime < Time.time) {
                transform.eulerAngles += new Vector3 (0.0f, 180.0f, 0.0f);
                turnTime = Time.time + Random.Range (60.0f, 180.0f);
                anim.SetFloat("Speed",1);
            }
        }
    }

    public void Walk() {
        anim.SetFloat ("Speed", 1);
    }

    public void walkToTarget (Transform target) {
        Vector3 direction = target.position - transform.position;
        direction = new Vector3 (direction.x, transform.position.y, direction.z);
        direction.Normalize ();
        const float SpeedDamping = 30.0f;
        // Slerp clamps t to 0..1, so at 60 fps t = 0.5 and each call covers half the remaining
        // turn; frames longer than 1/30 s face the target at once.
        direction = Vector3.Slerp (transform.forward, direction, Time.deltaTime * SpeedDamping);
        direction += transform.position;
        transform.LookAt (direction);
        // Keeps only the yaw so LookAt cannot tilt the model.
        transform.eulerAngles = new Vector3 (0.0f, transform.eulerAngles.y, 0.0f);
        anim.SetFloat ("Speed", 1);
    }

    public void walkAfterUnload () {
        anim = GetComponent<Animator>();
        // Returns -2, -1, 0 or 1, so ind is -1 (left) or 1 (right) with equal odds.
        int random = Random.Range (-2, 2);
        int ind = 0;
        if (random < 0) ind = -1;
        else ind = 1;
        Vector3 pos = transform.position + transform.right * 1000.0f * ind;
        Vector3 direction = pos - transform.position;
        direction = new Vector3 (direction.x, transform.position.y, direction.z);
        direction.Normalize ();
        // With damping 180, t reaches 1 once a frame lasts 1/180 s or more, so the turn is
        // effectively immediate.
        const float SpeedDamping = 180.0f;
        direction = Vector3.Slerp (transform.forward, direction, Time.deltaTime * SpeedDamping);
        direction += transform.position;
        transform.LookAt (direction);
        transform.eulerAngles = new Vector3 (0.0f, transform.eulerAngles.y, 0.0f);
        anim.SetFloat ("Speed", 1);
        // Arms the periodic turnaround in Update.
        startWalking = true;
    }

    public void Idle() {
        anim = GetComponent<Animator>();
        anim.SetFloat ("Speed", 0);
    }

    public void sleep() {
        // sleep hands the body to physics with its collider off, and wake reverses both.
        rigidBodyTransform.collider.enabled = false;
        rigidBodyTransform.rigidbody.isKinematic = false;
    }

    public void wake() {
        rigidBodyTransform.collider.enabled = true;
        rigidBodyTransform.rigidbody.isKinematic = true;
    }
}
