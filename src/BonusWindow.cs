/*
 * Shows and hides a single bonus window, reachable through the static ins set in Awake, and offers
 * a one-time bonus button until the player dismisses it for good. A saved PlayerPrefs flag decides
 * whether that button appears, and every hide hands control back to GameManager's previous state.
 */
using UnityEngine;
using UnityEngine.UI;

public class BonusWindow : MonoBehaviour {

    public Image windowBackground;
    public Button acceptButton;
    public Button oneTimeBonusButton;
    public Text text;
    private bool status;
    private int oneTimeBonus;

    public static BonusWindow ins;

    void Awake()
    {
        ins = this;
        status = false;
        windowBackground.gameObject.SetActive(false);
    }

	// Use this for initialization
	void Start () {
	
	}

    public void show(bool bshow, string msg)
    {
        // Calls that ask for the current state do nothing, so restorePreviousState runs once per
        // hide rather than on every call.
        if (status == bshow)
            return;

        oneTimeBonusButton.gameObject.SetActive(false);

        if (bshow)
        {
            oneTimeBonus = PlayerPrefs.GetInt("oneTimeBonus", 0);
            if (oneTimeBonus == 0)
                oneTimeBonusButton.gameObject.SetActive(true);
        }

        text.text = msg;
        windowBackground.gameObject.SetActive(bshow);
        status = bshow;

        if (!bshow)
            GameManager.ins.restorePreviousState();
    }

    public void show(bool bshow)
    {
        if (status == bshow)
            return;

        oneTimeBonusButton.gameObject.SetActive(false);

        if (bshow)
        {
            oneTimeBonus = PlayerPrefs.GetInt("oneTimeBonus", 0);
            if (oneTimeBonus == 0)
                oneTimeBonusButton.gameObject.SetActive(true);
        }
        windowBackground.gameObject.SetActive(bshow);
        status = bshow;

        if (!bshow)
            GameManager.ins.restorePreviousState();
    }

    public void dontShowBonusAgain()
    {
        // Save writes the flag out at once, so the button stays hidden on later runs.
        PlayerPrefs.SetInt("oneTimeBonus", 1);
        PlayerPrefs.Save();
        oneTimeBonusButton.gameObject.SetActive(false);
        show(false); /// Hide window
    }

	// Update is called once per frame
	void Update () {
	
	}
}
