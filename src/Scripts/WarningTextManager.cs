/*
 * Shows two timed text lines. printMessage keeps a warning for 3 seconds, and printFeedback shows
 * or blanks feedback for a given number of seconds. Update clears each line once its deadline has
 * passed, and Awake puts the latest instance in ins.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarningTextManager : MonoBehaviour {
    public Text warningText;
    public Text feedbackText;
    float warningTime;
    float feedbackTime;
    public static WarningTextManager ins;

    void Awake() {
        ins = this;
    }

    public void printMessage(string msg) {
        warningText.text = msg;
        warningTime = Time.time + 3.0f;
    }

    public void printFeedback(string msg, bool bshow, float seconds) {
        feedbackText.text = bshow ? msg : string.Empty;
        feedbackTime = Time.time + seconds;
    }

    // Update is called once per frame
    void Update () {
        if (warningTime < Time.time) warningText.text = string.Empty;
        if (feedbackTime < Time.time) feedbackText.text = string.Empty;
    }
}
