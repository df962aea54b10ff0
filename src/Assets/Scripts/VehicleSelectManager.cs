/*
 * Lets the player pick a vehicle: index 0, or an index whose vehicleUnlocked flag is 1, is stored
 * as selectedVehicle and saved before LevelSelect loads, and Escape returns to MainMenu.
 */
using UnityEngine;

public class VehicleSelectManager : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKey(KeyCode.Escape)) {
            Application.LoadLevel("MainMenu");
        }
    }

    public void selectVehicle(int i)
    {
        if (i != 0 && PlayerPrefs.GetInt("vehicleUnlocked" + i.ToString(), 0) != 1) {
            return;
        }

        PlayerPrefs.SetInt("selectedVehicle", i);
        PlayerPrefs.Save();
        Application.LoadLevel("LevelSelect");
    }
}
