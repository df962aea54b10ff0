/*
 * Blinks the text "Speed Bonus" on and off every half second while show(true) is in effect.
 * show(false) clears the text and stops the coroutine, and repeated calls with the same value do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SpeedBonusText : MonoBehaviour {
    Text text;
    bool status;
    /// <summary>
    /// blink keeps the coroutine loop running, and blinker holds that coroutine so show(false) can
    /// stop that same instance.
    /// </summary>
    bool blink;
    bool visible;
    IEnumerator blinker;
    public static SpeedBonusText ins;

    // Use this for initialization
    void Start () {
        ins = this;
        text = GetComponent<Text>();
        status = false;
        blink = false;
        visible = false;
        text.text = string.Empty;
    }
    
    IEnumerator blinkText() {
        while (blink) {
            // Flips visibility on each pass, so the text is shown for half a second and then blank
            // for half a second.
            visible = !visible;
            if (visible)
                text.text = "Speed Bonus";
            else
                text.text = string.Empty;
            yield return new WaitForSeconds(0.5f);
        }
        status = false;
        text.text = string.Empty;
    }

    public void show(bool bshow) {
        if (status == bshow) return;
        status = bshow;
        // Starts a coroutine only when none is blinking, so two loops never toggle the text
        // against each other.
        if (bshow && !blink) {
            blink = true;
            StartCoroutine(blinker = blinkText());
        }
        else if (!bshow && blink) {
            text.text = string.Empty;
            blink = false;
            StopCoroutine(blinker);
        }
    }
	
	// Update is called once per frame
	void Update () {
    }
}
