/*
 * Holds one level's ordered list of bus stop transforms. initRandomMission replaces that list with
 * five scene objects named "BusStop" plus a number from 1 to 76, each number 3 to 7 past the
 * previous one.
 */
using UnityEngine;

[System.Serializable]
public class LevelBusStops
{
    public Transform[] busStops;

    public Transform this[int index]
    {
        get
        {
            return busStops[index];
        }

        set
        {
            busStops[index] = value;
        }
    }

    public LevelBusStops()
    {

    }

    public int getLength()
    {
        return busStops.Length;
    }

    public void initRandomMission()
    {
        busStops = new Transform[5];

        // The integer range excludes 77, so the first stop is 1 to 76.
        int busStopNumber = Random.Range(1, 77);
        busStops[0] = GameObject.Find("BusStop" + busStopNumber.ToString()).transform;

        for (int j = 1; j < busStops.Length; j++)
        {
            busStopNumber += Random.Range(3, 8);

            // Numbers past 76 restart at 1 instead of wrapping, so 74 + 5 gives 1.
            if (busStopNumber > 76) {
                busStopNumber = 1;
            }

            busStops[j] = GameObject.Find("BusStop" + busStopNumber.ToString()).transform;
        }
    }
}
