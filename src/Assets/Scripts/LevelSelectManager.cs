/*
 * Runs the level select screen. At start it marks levels 0 to 3 as unlocked in PlayerPrefs, reads
 * each level's unlocked flag and the first three top scores, and updates any matching Level_N
 * buttons. Each load method writes the currentLevel, randomMission and freeDriving keys that
 * describe the run, then loads the Level1 scene. A shared loading flag is set before the scene
 * load, so later clicks return early and only one load starts.
 */
using UnityEngine;

public class LevelSelectManager : MonoBehaviour
{
    public UnityEngine.UI.Image loadingImage;
    public UnityEngine.UI.Button randomMissionButton;

    private bool loading;
    /// <summary>
    /// Unlocked flag per level index, where 1 means playable; it has 100 entries, so a level number
    /// passed to loadMap1Level must lie in 0 to 99.
    /// </summary>
    private int[] levelUnlocked;

    void Start()
    {
		levelUnlocked = new int[100];
		levelUnlocked[0] = 1;
		levelUnlocked[1] = 1;
		
		PlayerPrefs.SetInt("levelUnlocked0", 1);
		PlayerPrefs.Save();
        PlayerPrefs.SetInt("levelUnlocked1", 1);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("levelUnlocked2", 1);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("levelUnlocked3", 1);
        PlayerPrefs.Save();

		int ts1 = PlayerPrefs.GetInt("topScore1", 0);
		int ts2 = PlayerPrefs.GetInt("topScore2", 0);
		int ts3 = PlayerPrefs.GetInt("topScore3", 0);

		// The loop starts at 1, so index 0 keeps the 1 set above, and index 1 is reread from
		// PlayerPrefs, which was just set to 1.
		for (int i = 1; i < levelUnlocked.Length; i++)
        {
            levelUnlocked[i] = PlayerPrefs.GetInt("levelUnlocked" + i.ToString(), 0);
            GameObject go = GameObject.Find("Level_" + i.ToString());

			// Buttons are found by name, so only levels with a Level_N object in the scene are
			// updated; a saved value other than 0 or 1 leaves the button as it is.
			if (go != null && levelUnlocked[i] == 0) {
                go.GetComponent<LevelButton>().setLocked();
            } else if (go != null && levelUnlocked[i] == 1) {
                go.GetComponent<LevelButton>().setUnLocked();
            }

			if (i == 1) {
				go.GetComponent<LevelButton>().text.text = "Top Score\n" + ts1.ToString();
			} else if (i == 2) {
				go.GetComponent<LevelButton>().text.text = "Top Score\n" + ts2.ToString();
			} else if (i == 3) {
				go.GetComponent<LevelButton>().text.text = "Top Score\n" + ts3.ToString();
			}

        }

        loadingImage.gameObject.SetActive(false);
        loading = false;
    }

    void OnDestroy()
    {
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.Escape)) {
            Application.LoadLevel("VehicleSelect");
        }
    }

    public void loadMap1Level(int i)
    {
        if (loading) {
            return;
        }
        // Rejects locked levels: for example, i = 5 with levelUnlocked5 never saved reads as 0,
        // and the method does nothing.
        if (levelUnlocked[i] != 1) {
            return;
        }

        loadingImage.gameObject.SetActive(true);
        loading = true;

        PlayerPrefs.SetInt("currentLevel", i);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("randomMission", 0);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("freeDriving", 0);
        PlayerPrefs.Save();
        Application.LoadLevel("Level1");
    }

    public void loadRandomMission()
    {
        if (loading) {
            return;
        }

        loadingImage.gameObject.SetActive(true);
        loading = true;

        PlayerPrefs.SetInt("currentLevel", 0);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("randomMission", 1);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("freeDriving", 0);
        PlayerPrefs.Save();
        Application.LoadLevel("Level1");
    }

    public void loadFreeDriving()
    {
        if (loading) {
            return;
        }

        loadingImage.gameObject.SetActive(true);
        loading = true;

        PlayerPrefs.SetInt("currentLevel", 1);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("randomMission", 0);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("freeDriving", 1);
        PlayerPrefs.Save();
        Application.LoadLevel("Level1");
    }

    public void loadVehicleSelect()
    {
        Application.LoadLevel("VehicleSelect");
    }
}
