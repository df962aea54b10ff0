/*
 * Swings two bus door pivots open or closed a little every frame, according to a flag set by
 * openCloseDoors. Once both doors are nearly open, it starts passenger loading in GameManager.
 * Door 1 turns between 0 and 90 degrees of local yaw, and door 2 between 359 and 270.
 */
using UnityEngine;

public class BusDoors : MonoBehaviour {

    public Transform doorPivot1;
    public Transform doorPivot2;
    private bool doorOpen;

	// Use this for initialization
	void Start () {
        doorOpen = false;

        doorPivot2.localEulerAngles = new Vector3(doorPivot2.localEulerAngles.x, 359, doorPivot2.localEulerAngles.z); /// To optimise collision detection
	}
	
	// Update is called once per frame
	void Update () {
        if (doorOpen)
        {
            openDoors();
        }
        else
        {
            closeDoors();
        }
	}

    public void openCloseDoors(bool open)
    {
        doorOpen = open;
    }

    private void openDoors()
    {
        if (doorPivot1.localEulerAngles.y < 90)
        {
            doorPivot1.localEulerAngles = Vector3.Slerp(doorPivot1.localEulerAngles, new Vector3(doorPivot1.localEulerAngles.x, 90, doorPivot1.localEulerAngles.z), 1.25f * Time.deltaTime);
        }

        if (doorPivot2.localEulerAngles.y > 270)
        {
            doorPivot2.localEulerAngles = Vector3.Slerp(doorPivot2.localEulerAngles, new Vector3(doorPivot2.localEulerAngles.x, 270, doorPivot2.localEulerAngles.z), 1.25f * Time.deltaTime);
        }

        // This check runs every frame, so startLoadingPassengers is called repeatedly for as long
        // as both doors stay within 10 degrees of fully open.
        if (doorPivot1.localEulerAngles.y > 80 && doorPivot2.localEulerAngles.y < 280)
        {
            GameManager.ins.startLoadingPassengers();
        }
    }

    private void closeDoors()
    {
        // Each door stops being adjusted once it is within a degree of closed, which keeps the
        // slowing interpolation from running forever.
        if (doorPivot1.localEulerAngles.y > 1)
        {
            doorPivot1.localEulerAngles = Vector3.Slerp(doorPivot1.localEulerAngles, new Vector3(doorPivot1.localEulerAngles.x, 0, doorPivot1.localEulerAngles.z), 1.25f * Time.deltaTime);
        }

        if (doorPivot2.localEulerAngles.y < 359) ///359 elements don't get included in collision detection
        {
            doorPivot2.localEulerAngles = Vector3.Slerp(doorPivot2.localEulerAngles, new Vector3(doorPivot2.localEulerAngles.x, 360, doorPivot2.localEulerAngles.z), 1.25f * Time.deltaTime);
        }
    }
}
