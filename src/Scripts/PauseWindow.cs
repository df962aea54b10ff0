/*
 * Shows or hides a pause panel, reached through the static ins set in Awake, and starts with it
 * hidden. show toggles the background object and records the state in status, so repeated calls
 * with the same value do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseWindow : MonoBehaviour {
    public Image windowBackground;
    public Text windowText;
    public Button resumeButton;
    public Button restartButton;
    public Button backButton;
    public Text titleText;
    public Text detailText;
    bool status;
    public static PauseWindow ins;

    void Awake() {
        ins = this;
    }
	
	// Use this for initialization
	void Start () {
        status = false;
        windowBackground.gameObject.SetActive(false);
	}

    public void show(bool bshow) {
        if (status == bshow) return;
        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
    }
	
	// Update is called once per frame
	void Update () {
	}
}
