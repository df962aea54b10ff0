/*
 * Runs a settings panel for the steering control mode and the steering sensitivity. Start loads
 * both values from PlayerPrefs and hides the panel. Update keeps the sensitivity field and its
 * label in step with the slider. applySettings writes both values back, passes them to
 * GameManager, hides the panel and asks GameManager to restore its previous state.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : MonoBehaviour {
    public Image windowBackground;
    public Text windowText;
    public Button acceptButton;
    public Toggle tiltToggle;
    public Toggle buttonToggle;
    public Toggle steeringWheelToggle;
    public Text steeringSensitivityText;
    public Slider steeringSensitivitySlider;
    /// <summary>
    /// Mirrors whether the panel is shown, so showSettings can return early when asked for the
    /// state it is already in.
    /// </summary>
    bool status;
    float steeringSensitivity;
    public static SettingsWindow ins;

    void Awake() {
        ins = this;
    }

    // Use this for initialization
    void Start () {
        int steeringControl = PlayerPrefs.GetInt ("SteeringControl", 0);
        steeringSensitivity = PlayerPrefs.GetFloat ("SteeringSensitivity", 1.0f);
        // Stored modes are 0 for tilt, 1 for buttons and 2 for the steering wheel. Any other value
        // matches no branch and leaves the toggles as they were set in the scene.
        if (steeringControl == 0) {
            tiltToggle.isOn = true;
            buttonToggle.isOn = false;
            steeringWheelToggle.isOn = false;
        }
        else if (steeringControl == 1) {
            tiltToggle.isOn = false;
            buttonToggle.isOn = true;
            steeringWheelToggle.isOn = false;
        }
        else if (steeringControl == 2) {
            tiltToggle.isOn = false;
            buttonToggle.isOn = false;
            steeringWheelToggle.isOn = true;
        }
        steeringSensitivitySlider.value = steeringSensitivity;
        steeringSensitivityText.text = "Steering Sensitivity: " + steeringSensitivity.ToString ("0.0");
        // Marks the panel as shown first so the following showSettings(false) passes its
        // early-return check and actually deactivates the background.
        status = true;
        showSettings(false);
    }

    void updateSteeringSensitivityText() {
        steeringSensitivityText.text = "Steering Sensitivity: " + steeringSensitivity.ToString ("0.0");
    }

    public void resetSteeringSensitivity() {
        steeringSensitivity = 1.0f;
        // Moving the slider to the same value as the field means Update finds no difference on the
        // next frame.
        steeringSensitivitySlider.value = steeringSensitivity;
        updateSteeringSensitivityText ();
    }

    public void showSettings(bool bshow) {
        if (status == bshow) return;
        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
    }

    public void applySettings () {
        PlayerPrefs.SetFloat ("SteeringSensitivity", steeringSensitivity);
        PlayerPrefs.Save ();
        GameManager.ins.updateSteeringSensitivity ();
        // Saves and sends the first toggle found on, checked in the order tilt, buttons, wheel. If
        // none is on, the mode is left unchanged.
        if (tiltToggle.isOn) {
            PlayerPrefs.SetInt ("SteeringControl", 0);
            GameManager.ins.setSteeringControl (0);
        }
        else if (buttonToggle.isOn) {
            PlayerPrefs.SetInt ("SteeringControl", 1);
            GameManager.ins.setSteeringControl (1);
        }
        else if (steeringWheelToggle.isOn) {
            PlayerPrefs.SetInt ("SteeringControl", 2);
            GameManager.ins.setSteeringControl (2);
        }
        PlayerPrefs.Save ();
        showSettings (false);
        GameManager.ins.restorePreviousState ();
    }
	
	// Update is called once per frame
	void Update () {
        // Polls the slider every frame. For example, dragging it to 1.5 sets the field to 1.5 and
        // the label to "Steering Sensitivity: 1.5".
        if (steeringSensitivitySlider.value != steeringSensitivity) {
            steeringSensitivity = steeringSensitivitySlider.value;
            updateSteeringSensitivityText ();
        }
	}
}
