/*
 * Shows the intro panel for the current level, using that level's text and image from
 * LevelManager. In free driving, or when the level's text is empty, the panel stays hidden and
 * GameManager is moved straight to the Started state.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartupWindow : MonoBehaviour {
    public Image windowBackground;
    public Image levelImage;
    public Text levelText;
    public Text titleText;
    public Button acceptButton;
    bool status;
    public static StartupWindow ins;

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
        // In free driving the panel is never shown, even for show(true), and the game starts at
        // once.
        if (GameManager.ins.freeDriving) {
            windowBackground.gameObject.SetActive (false);
            status = false;
            GameManager.ins.setState(GameManager.State.Started);
            return;
        }
        if (bshow) {
            // The current level is taken as 1-based, so level 1 reads index 0. A result below 0 is
            // clamped to index 0.
            int level = GameManager.ins.getCurrentLevel () - 1;
            if(level < 0) level = 0;
            titleText.text = string.Empty;
            levelText.text = LevelManager.ins.levelStrings[level];
            levelImage.sprite = LevelManager.ins.levelImages[level];
            // The image object is hidden for levels that have no sprite.
            levelImage.gameObject.SetActive(levelImage.sprite != null);
            // An empty level text means there is no intro. The show request is turned into a hide
            // and play starts immediately.
            if (levelText.text == string.Empty) {
                bshow = false;
                GameManager.ins.setState (GameManager.State.Started);
            }
        }
        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
    }
	
	// Update is called once per frame
	void Update () {
	}
}
