/*
 * Shows or hides a level button's lock overlay and tracks whether it is locked; the level select
 * screen sets this state from saved progress when it starts.
 */
using UnityEngine;

public class LevelButton : MonoBehaviour
{
    public UnityEngine.UI.Image lockedImage;
    public UnityEngine.UI.Image image;
    public UnityEngine.UI.Text text;

    private bool locked;

    void Start()
    {
        locked = false;
    }

    void Update()
    {
    }

    public void setLocked()
    {
        lockedImage.gameObject.SetActive(true);
        locked = true;
    }

    public void setUnLocked()
    {
        lockedImage.gameObject.SetActive(false);
        locked = false;
    }

    public bool isLocked()
    {
        return locked;
    }
}
