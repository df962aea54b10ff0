/*
 * A single-instance feedback popup: Awake stores itself in ins and hides the background, and show
 * sets the message and toggles the background only when the requested state differs from the
 * cached status.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeedbackWindow : MonoBehaviour {

    public Image windowBackground;
    public Button acceptButton;
    public Text text;
    private bool status;

    public static FeedbackWindow ins;

    void Awake()
    {
        ins = this;
        status = false;
        windowBackground.gameObject.SetActive(false);
    }

    public void show(bool bshow, string msg)
    {
        text.text = msg;
        show(bshow);
    }

    public void show(bool bshow)
    {
        if (status == bshow)
            return;

        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
    }
}
