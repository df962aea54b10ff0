/*
 * Turns finger drags on an on-screen wheel image into steering calls on GameManager. onStartSteer
 * records the touch angle, onSteer rotates the image relative to it each call, and onEndSteer
 * resets the wheel and stops steering. The direction of rotation since the previous call picks a
 * right or left turn. fangle accumulates the turn amount, scaled by a sensitivity read from
 * PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SteeringWheelManager : MonoBehaviour {
    public Image steeringWheelImage;
    public Text text;
    /// <summary>
    /// Angle in degrees from the wheel centre to the touch-down point, so rotation starts at zero
    /// where the finger landed.
    /// </summary>
    float baseAngle;
    bool canSteer;
    int direction;
    int prevDirection;
    float prevZ;
    /// <summary>
    /// Accumulated steering value sent to GameManager, positive for right and negative for left,
    /// zeroed at the start and end of each steer.
    /// </summary>
    float fangle;
    float steeringSensitivity;
    public static SteeringWheelManager ins;

    void Awake() {
        ins = this;
    }

    // Use this for initialization
    void Start () {
        canSteer = false;
        direction = 0;
        prevDirection = 0;
        prevZ = 0.0f;
        fangle = 0.0f;
        updateSteeringSensitivity ();
	}

    // Update is called once per frame
    void Update () {
	}

    public void updateSteeringSensitivity() {
        // Defaults to 1.0 when the key has never been saved.
        steeringSensitivity = PlayerPrefs.GetFloat ("SteeringSensitivity", 1.0f);
    }

    public void show () {
        steeringWheelImage.gameObject.SetActive (true);
    }

    public void hide () {
        steeringWheelImage.gameObject.SetActive (false);
    }

    public Vector2 getTouchPosition () {
        int n = Input.touchCount;
        for (int i = 0; i < n; ++i) {
            Touch touch = Input.GetTouch (i);
            // The hit box reaches the image size plus 10 px out from the wheel's position on each
            // side. The first matching touch in index order wins; with no match the result is
            // Vector2.zero.
            if (touch.position.x >= steeringWheelImage.rectTransform.position.x - (steeringWheelImage.rectTransform.sizeDelta.x + 10)) {
                if (touch.position.x <= steeringWheelImage.rectTransform.position.x + (steeringWheelImage.rectTransform.sizeDelta.x + 10)) {
                    if (touch.position.y >= steeringWheelImage.rectTransform.position.y - (steeringWheelImage.rectTransform.sizeDelta.y + 10)) {
                        if (touch.position.y <= steeringWheelImage.rectTransform.position.y + (steeringWheelImage.rectTransform.sizeDelta.y + 10)) {
                            return touch.position;
                        }
                    }
                }
            }
        }
        return Vector2.zero;
    }

    public void onSteer () {
        Vector3 pos = steeringWheelImage.rectTransform.position;
        Vector2 dir = new Vector2 (pos.x, pos.y);
        dir = getTouchPosition () - dir;
        // Atan2 gives -180..180 degrees, and subtracting baseAngle makes the touch-down direction
        // zero.
        float angle = (Mathf.Atan2 (dir.y, dir.x) * Mathf.Rad2Deg) - baseAngle;
        steeringWheelImage.rectTransform.rotation = Quaternion.AngleAxis (angle, Vector3.forward);
        // eulerAngles.z reads back in 0..360, so a falling z means a clockwise right turn. A jump
        // of more than 300, such as prevZ 5 to z 355, is the same turn crossing zero.
        if (prevZ > steeringWheelImage.rectTransform.eulerAngles.z || steeringWheelImage.rectTransform.eulerAngles.z > prevZ + 300.0f) {
            direction = 1;
            if (prevDirection != direction) {
                // A change of direction lets GameManager stop the previous steer first.
                GameManager.ins.stopSteerWheel();
            }
            prevDirection = direction;
            if (fangle < 0.0f) {
                // A leftover left value decays by 15% per call instead of dropping to zero.
                fangle *= 0.85f;
            }
            // Grows by 0.4 × sensitivity per second, and above 0.3 it also grows 2.5% per call. At
            // sensitivity 1 and 60 fps it gains about 0.0067 per frame and takes about 45 frames
            // to reach 0.3, then speeds up.
            fangle += 0.4f * steeringSensitivity * Time.deltaTime;
            if (fangle > 0.3f) {
                fangle *= 1.025f;
            }
            GameManager.ins.steerRightWheel (fangle);
        }
        else if (prevZ < steeringWheelImage.rectTransform.eulerAngles.z || prevZ > steeringWheelImage.rectTransform.eulerAngles.z + 300.0f) {
            direction = -1;
            if (prevDirection != direction) {
                GameManager.ins.stopSteerWheel();
            }
            if (fangle > 0.0f) {
                fangle *= 0.85f;
            }
            fangle -= 0.4f * steeringSensitivity * Time.deltaTime;
            if (fangle < -0.3f) {
                fangle *= 1.025f;
            }
            prevDirection = direction;
            GameManager.ins.steerLeftWheel (fangle);
        }
        // Stored even when neither branch ran, so each comparison covers only the last call.
        prevZ = steeringWheelImage.rectTransform.eulerAngles.z;
    }

    public void onStartSteer () {
        Vector3 pos = steeringWheelImage.rectTransform.position;
        Vector2 dir = new Vector2 (pos.x, pos.y);
        dir = getTouchPosition() - dir;
        baseAngle = Mathf.Atan2 (dir.y, dir.x) * Mathf.Rad2Deg;
        direction = 0;
        fangle = 0.0f;
        // Gives the first onSteer a baseline to compare against.
        prevZ = steeringWheelImage.rectTransform.eulerAngles.z;
    }

    public void onEndSteer () {
        // Snaps the wheel back to zero at once and clears fangle before GameManager stops
        // steering.
        steeringWheelImage.rectTransform.eulerAngles = new Vector3 (steeringWheelImage.rectTransform.eulerAngles.x, steeringWheelImage.rectTransform.eulerAngles.y, 0.0f);
        fangle = 0.0f;
        GameManager.ins.stopSteer();
    }

    /// <summary>
    /// Rotates the wheel about 200 degrees per second in steps roughly 0.01 s apart. It rises to
    /// 340 after a right turn or falls to 20 after a left one, then snaps to zero.
    /// </summary>
    IEnumerator resetSteer () {
        if (direction == 1) {
            while (steeringWheelImage.rectTransform.eulerAngles.z < 340.0f) {
                steeringWheelImage.rectTransform.eulerAngles += new Vector3 (steeringWheelImage.rectTransform.eulerAngles.x, steeringWheelImage.rectTransform.eulerAngles.y, 200 * Time.deltaTime);
                yield return new WaitForSeconds (0.01f);
            }
            direction = 0;
        }
        else if (direction == -1) {
            while (steeringWheelImage.rectTransform.eulerAngles.z > 20.0f) {
                steeringWheelImage.rectTransform.eulerAngles += new Vector3 (steeringWheelImage.rectTransform.eulerAngles.x, steeringWheelImage.rectTransform.eulerAngles.y, -200 * Time.deltaTime);
                yield return new WaitForSeconds (0.01f);
            }
            direction = 0;
        }
        steeringWheelImage.rectTransform.eulerAngles = new Vector3 (steeringWheelImage.rectTransform.eulerAngles.x, steeringWheelImage.rectTransform.eulerAngles.y, 0.0f);
    }
}
