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

        int rnrs = Random.Range(1, 77);
        busStops[0] = GameObject.Find("BusStop" + rnrs.ToString()).transform;

        for (int j = 1; j < 5; j++)
        {
            rnrs += Random.Range(3, 8);

            if (rnrs > 76) {
                rnrs = 1;
            }

            busStops[j] = GameObject.Find("BusStop" + rnrs.ToString()).transform;
        }
    }
}
