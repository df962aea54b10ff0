/*
 * Serves the bus stop sequence, intro image, text and time limit for each level. Levels are
 * numbered from 1 and read from array slot level - 1, except in a random mission, where slot 0 is
 * used for every level. currentBusStopIndex is only reset in Start, so successive getNextBusStop
 * calls walk one sequence.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public LevelBusStops[] levelBusStops;
    public Sprite[] levelImages;
    public string[] levelStrings;
    public float[] levelTime;
    public int levelCount;
    public bool randomMission;

    private int currentBusStopIndex;
    private Transform currentBusStop;
    private Transform nextBusStop;
    private int currentLevel;

    public static LevelManager ins = null;

    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        currentBusStopIndex = 0;
    }

    /// <summary>
    /// Rebuilds slot 0 as a random five-stop route with a 900-second limit, no image and its own
    /// description.
    /// </summary>
    public void initRandomMission()
    {
        randomMission = true;

        levelBusStops[0].initRandomMission();
        levelTime[0] = 900;
        levelImages[0] = null;

        levelStrings[0] = "Being a Spare Driver is a tough job. You " +
            "never know which bus stop comes next, everytime you will have a different line. " +
            "Your duty will be helping other drivers in your team, visiting the bus stops where they can't be there in time. Our center will update your GPS and direct you to the busiest bus stops in order to keep up the good service for customers. The greatest challenge is to find your direction against time.";
    }

    public int getBusStopCount(int icurrentLevel)
    {
        if (randomMission) {
            return levelBusStops[0].getLength();
        }

        return levelBusStops[icurrentLevel - 1].getLength();
    }

    public int getCurrentBusStopIndex()
    {
        return currentBusStopIndex;
    }

    public int getCurrentLevel()
    {
        return currentLevel;
    }

    /// <summary>
    /// Returns the stop at the cursor and advances it, then peeks at the following stop; both stay
    /// null past the end. With three stops, the third call returns stop 2 with no next stop, and a
    /// fourth returns null.
    /// </summary>
    public Transform getNextBusStop(int icurrentLevel)
    {
        currentLevel = icurrentLevel;
        currentBusStop = null;
        nextBusStop = null;

        if (randomMission) {

            if (currentBusStopIndex < levelBusStops[0].getLength()) {
                currentBusStop = levelBusStops[0][currentBusStopIndex++];
            }
            if (currentBusStopIndex < levelBusStops[0].getLength()) {
                nextBusStop = levelBusStops[0][currentBusStopIndex];
            }

            return currentBusStop;

        } else {

            if (currentBusStopIndex < levelBusStops[currentLevel - 1].getLength()) {
                currentBusStop = levelBusStops[currentLevel - 1][currentBusStopIndex++];
            }
            if (currentBusStopIndex < levelBusStops[currentLevel - 1].getLength()) {
                nextBusStop = levelBusStops[currentLevel - 1][currentBusStopIndex];
            }

            return currentBusStop;
        }
    }

    /// <summary>
    /// The argument is not read; the answer comes from the most recent getNextBusStop call.
    /// </summary>
    public bool isLastBusStop(int icurrentLevel)
    {
        if (nextBusStop == null) {
            return true;
        }

        return false;
    }

    public float getLevelTime(int icurrentLevel)
    {
        if (randomMission) {
            return levelTime[0];
        }

        return levelTime[icurrentLevel - 1];
    }

    void Update()
    {
    }
}
