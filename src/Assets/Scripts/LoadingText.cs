/*
 * Shows a message overlay while passengers load or unload, reachable through the static ins set in
 * Awake; Start caches the Image and the child Text and hides both.
 */
using UnityEngine;

public class LoadingText : MonoBehaviour
{
    private UnityEngine.UI.Image image;
    private UnityEngine.UI.Text text;

    public static LoadingText ins = null;

    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        image = GetComponent<UnityEngine.UI.Image>();
        text = transform.FindChild("Text").GetComponent<UnityEngine.UI.Text>();
        image.enabled = false;
        text.enabled = false;
    }

    public void showLoading(bool bshow)
    {
        image.enabled = bshow;
        text.enabled = bshow;
        // Both methods toggle the same image and text and differ only in the message they set.
        text.text = "Loading Passengers...";
    }

    public void showUnloading(bool bshow)
    {
        image.enabled = bshow;
        text.enabled = bshow;
        text.text = "Last stop.\nUnloading Passengers...";
    }

    void Update()
    {
    }
}
