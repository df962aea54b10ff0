/*
 * Handles the main menu: keeps the screen awake, quits on Escape, moves to vehicle selection
 * behind a loading overlay, and can wipe saved progress in PlayerPrefs.
 */
using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
    public UnityEngine.UI.Image loadingImage;

    private bool loading;
    public static MainMenuManager ins = null;

    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        loadingImage.gameObject.SetActive(false);
        loading = false;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.Escape)) {
            Application.Quit();
        }
    }

    public void levelSelect()
    {
        // Ignores repeated clicks once a load has begun, because loading stays true until the
        // scene changes.
        if (loading) {
            return;
        }

        loadingImage.gameObject.SetActive(true);
        loading = true;
        Application.LoadLevel("VehicleSelect");
    }

    public void resetGame()
    {
        PlayerPrefs.SetInt("money", 0);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("xp", 0);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("randomMissionActivated", 0);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("totalPassengersLoaded", 0);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("totalBusStopsCompleted", 0);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("randomMission", 0);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("currentLevel", 1);
        PlayerPrefs.Save();

        // Clears level flags 1 to 99, matching the 100-entry array in LevelSelectManager; levels 1
        // to 3 are set back to 1 when that screen starts.
        for (int rs = 1; rs < 100; rs++) {
            PlayerPrefs.SetInt("levelUnlocked" + rs.ToString(), 0);
            PlayerPrefs.Save();
        }

        // Clears vehicle flags 1 to 19; money, xp and the counters above are set to zero rather
        // than deleted.
        for (int rs = 1; rs < 20; rs++) {
            PlayerPrefs.SetInt("vehicleUnlocked" + rs.ToString(), 0);
            PlayerPrefs.Save();
        }
    }

    public void rateGame()
    {
        Application.OpenURL("market://details?id=com.example.citybusdriver");
    }

    public void facebookLike()
    {
        Application.OpenURL("fb://profile/YOUR_PROFILE_ID");
    }
}
