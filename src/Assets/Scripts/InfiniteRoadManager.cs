/*
 * Keeps a short chain of road segments ahead of the player bus and a pool of up to 20 traffic cars
 * placed ahead of it, and scores near misses. initRoads lays three segments end to end, then each
 * frame updateRoads moves the rear segment to the front once the bus is within 700 units of the
 * chain's end. Cars are placed by initCars, spawnCars or rePositionCar at a random lane offset
 * ahead of the bus, and their slot is freed by removeCar. getCollider lets a car find what is just
 * ahead of it, and awards combo points when the bus passes close at speed.
 */
using UnityEngine;

public class InfiniteRoadManager : MonoBehaviour
{
    public Transform[] roadPrefabs;
    public Transform[] carPrefabs;

    private Transform[] roads;
    /// <summary>
    /// Fixed slots of up to 20 cars; a null slot is free and can be filled by spawnCars.
    /// </summary>
    private Transform[] cars;
    public float spawnInterval = 1;
    private float spawnTime;
    public float carSpawnInterval = 2;
    private float carSpawnTime;
    /// <summary>
    /// Count of occupied road slots; removeRoad lowers it and the spawn paths raise it.
    /// </summary>
    private int numRoads;
    private int roadIndex;
    private int numCars;
    private int carSpawnIndex;
    private float spawnDistance;
    private Transform playerBus;
    /// <summary>
    /// Time until which another near miss extends the current combo.
    /// </summary>
    private float comboTime;
    private int combos;

    public static InfiniteRoadManager ins = null;

    void Awake()
    {
        // Set in Awake so other scripts can reach this instance from their Start.
        ins = this;
    }

    void Start()
    {
        roads = new Transform[4];
        cars = new Transform[20];
        spawnTime = 0;
        carSpawnTime = 0;
        numRoads = 0;
        roadIndex = 0;
        numCars = 0;
        carSpawnIndex = Random.Range(0, cars.Length);
        spawnDistance = 100;
        comboTime = 0;
        combos = 1;

        initPlayerBus();
    }

    void OnDestroy()
    {
    }

    private void initPlayerBus()
    {
        playerBus = GameManager.ins.getBus();
    }

    public void removeRoad(int index)
    {
        // Expects the slot to be occupied; the slot is cleared afterwards so it can be refilled.
        Destroy(roads[index].gameObject);
        roads[index] = null;
        numRoads--;
    }

    public void removeCar(int index)
    {
        Destroy(cars[index].gameObject);
        cars[index] = null;
        numCars--;
        // Each removed car adds 5 points.
        GameManager.ins.addScore(5);
    }

    /// <summary>
    /// Level 2 uses prefabs 3 to 5, level 3 uses 6 to 8, and any other value uses 0 to 2; each
    /// segment starts at the previous one's EndPoint child.
    /// </summary>
    public void initRoads(int ilevel)
    {
        Vector3 nextpos = GameObject.Find("StartPoint_1").transform.position;
        int firstRoadIndex = 0;

        switch (ilevel) {
            case 2:
                firstRoadIndex = 3;
                break;
            case 3:
                firstRoadIndex = 6;
                break;
            default:
                firstRoadIndex = 0;
                break;
        }

        int oldIndex = 0;
        int index = firstRoadIndex;
        Transform go = (Transform)Instantiate(roadPrefabs[index], nextpos, roadPrefabs[index].rotation);
        numRoads = 1;
        roadIndex = 0;
        go.GetComponent<RoadManager>().index = roadIndex;
        roads[roadIndex] = go;

        nextpos = roads[oldIndex].FindChild("EndPoint").position;
        oldIndex = 1;
        index = firstRoadIndex + 1;
        go = (Transform)Instantiate(roadPrefabs[index], nextpos, roadPrefabs[index].rotation);
        numRoads = 2;
        roadIndex = 1;
        go.GetComponent<RoadManager>().index = roadIndex;
        roads[roadIndex] = go;

        nextpos = roads[oldIndex].FindChild("EndPoint").position;
        oldIndex = 2;
        index = firstRoadIndex + 2;
        go = (Transform)Instantiate(roadPrefabs[index], nextpos, roadPrefabs[index].rotation);
        numRoads = 3;
        roadIndex = 2;
        go.GetComponent<RoadManager>().index = roadIndex;
        roads[roadIndex] = go;
    }

    /// <summary>
    /// Leapfrogs the three segments in slots 0 to 2, which initRoads must have filled first.
    /// </summary>
    private void updateRoads()
    {
        if (playerBus == null) {
            initPlayerBus();
        }

        Vector3 pos = roads[2].FindChild("EndPoint").position;
        float dist = (playerBus.position - pos).magnitude;

        // While the bus is more than 700 units from the chain's end, nothing moves.
        if (dist > 700)
        {
            spawnTime = Time.time + spawnInterval;
            return;
        }

        // Rotates slots so old 1 becomes 0, old 2 becomes 1, and the rear segment in old 0 becomes
        // the new front in slot 2.
        Transform temp1 = roads[1];
        Transform temp3 = roads[2];
        roads[2] = roads[0];
        roads[1] = temp3;
        roads[0] = temp1;

        // The tiny lift in y separates the moved segment from the one it joins.
        pos += new Vector3(0, 0.0001f, 0);
        roads[2].position = pos;
    }

    /// <summary>
    /// Adds one random segment of the current level's set after the newest one, gated by spawnTime
    /// and the 700-unit distance.
    /// </summary>
    private void spawnRoad()
    {
        if (spawnTime > Time.time) {
            return;
        }

        if (numRoads > roads.Length) {
            return;
        }

        Vector3 pos;

        // With nothing placed yet, the chain begins at the StartPoint_1 object.
        if (roadIndex == 0 && numRoads == 0) {
            pos = GameObject.Find("StartPoint_1").transform.position;

        } else {
            int oldIndex = roadIndex - 1;

            // At slot 0 the previous segment is taken from the last slot.
            if (oldIndex < 0) {
                oldIndex = roads.Length - 1;
            }

            pos = roads[oldIndex].FindChild("EndPoint").position;

            if (playerBus == null) {
                initPlayerBus();
            }

            float dist = (playerBus.position - pos).magnitude;

            if (dist > 700) {
                spawnTime = Time.time + spawnInterval;
                return;
            }
        }

        if (roads[roadIndex] != null) {
            removeRoad(roadIndex);
        }

        if (numRoads > 0) {
            pos += new Vector3(0, 0.0001f, 0);
        }

        int ilevel = GameManager.ins.getCurrentLevel();
        int firstRoadIndex = 0;

        switch (ilevel) {
            case 2:
                firstRoadIndex = 3;
                break;
            case 3:
                firstRoadIndex = 6;
                break;
            default:
                firstRoadIndex = 0;
                break;
        }

        // The integer Random.Range excludes its upper bound, so level 2 picks prefab 3, 4 or 5.
        int index = Random.Range(firstRoadIndex, firstRoadIndex + 3);
        Transform go = (Transform)Instantiate(roadPrefabs[index], pos, roadPrefabs[index].rotation);
        numRoads++;
        go.GetComponent<RoadManager>().index = roadIndex;
        roads[roadIndex] = go;
        roadIndex++;

        // Once roadIndex reaches 4, sortRoads drops the oldest segment and moves the write slot
        // back to 3.
        if (roadIndex > roads.Length - 1) {
            sortRoads();
        }

        spawnTime = Time.time + spawnInterval;

        // Until three segments exist, spawnTime is 0, so the next call spawns at once.
        if (numRoads < 3) {
            spawnTime = 0;
        }
    }

    /// <summary>
    /// Destroys slot 0 and shifts each later slot down one, leaving the last slot empty.
    /// </summary>
    private void sortRoads()
    {
        removeRoad(0);

        for (int i = 0; i < roads.Length - 1; i++) {
            roads[i] = roads[i + 1];
        }

        roads[roads.Length - 1] = null;
        roadIndex--;
    }

    /// <summary>
    /// Fills every car slot with prefab i, so carPrefabs needs at least 20 entries.
    /// </summary>
    public void initCars()
    {
        if (playerBus == null) {
            initPlayerBus();
        }

        spawnDistance = 2000;
        Vector3 lastpos = Vector3.zero;
        float mindist = 20;

        for (int i = 0; i < cars.Length; i++)
        {
            // The float Random.Range gives 0 to 2000, so cars start 500 to 2500 units ahead.
            float dist = Random.Range(0, spawnDistance);
            dist += 500;

            Vector3 pos = playerBus.position + playerBus.forward * dist;
            // Only the forward z is kept; x is reset to a random value from -10 to 31 and y to 0.
            pos = new Vector3(0, 0, pos.z);
            pos += new Vector3(Random.Range(-10f, 31f), 0, 0);

            // A car closer than 10 units to the previous one is pushed 20 units further along z.
            if ((pos - lastpos).magnitude < 10)
            {
                pos += new Vector3(0, 0, mindist);
            }

            lastpos = pos;
            cars[i] = (Transform)Instantiate(carPrefabs[i], pos, carPrefabs[i].rotation);
            cars[i].GetComponent<AIMove>().setCloseDrive(false);
        }

        numCars = cars.Length;
    }

    /// <summary>
    /// Moves an existing car 300 to 1500 units ahead of the bus, or 300 to 1200 once travel
    /// distance passes 5000, and clears its close-drive flag so it can score again.
    /// </summary>
    public void rePositionCar(Transform self)
    {
        spawnDistance = 1500;

        if (GameManager.ins.getTravelDistance() > 5000)
        {
            spawnDistance = 1200;
        }

        float dist = Random.Range(300, spawnDistance);
        Vector3 pos = playerBus.position + playerBus.forward * dist;
        pos = new Vector3(0, 0, pos.z);
        pos += new Vector3(Random.Range(-10f, 31f), 0, 0);
        self.position = pos;
        self.GetComponent<AIMove>().setCloseDrive(false);
    }

    /// <summary>
    /// Travel distance sets the car limit and spawn depth: up to 1000 allows 5 cars 500 to 700
    /// ahead, 2000 allows 10 at 500 to 680, 4000 allows 15, and beyond 5000 allows 20.
    /// </summary>
    private void spawnCars()
    {
        int maxcars = 5;
        spawnDistance = 200;

        if (GameManager.ins.getTravelDistance() > 1000 && GameManager.ins.getTravelDistance() <= 3000)
        {
            maxcars = 10;
            spawnDistance = 180;
        }
        else if (GameManager.ins.getTravelDistance() > 3000 && GameManager.ins.getTravelDistance() <= 5000)
        {
            maxcars = 15;
            spawnDistance = 160;
        }
        else if (GameManager.ins.getTravelDistance() > 5000)
        {
            maxcars = 20;
            spawnDistance = 140;
        }

        if (maxcars > cars.Length) {
            maxcars = cars.Length;
        }

        if (numCars >= maxcars) {
            return;
        }

        if (carSpawnTime > Time.time) {
            return;
        }

        int spawnCount = 1;

        // spawnCount is 1, so at most one car is placed per call, in the first free slot.
        for (int j = 0; j < spawnCount; j++)
        {
            for (int i = 0; i < cars.Length; i++)
            {
                if (cars[i] == null)
                {
                    if (playerBus == null) {
                        initPlayerBus();
                    }
                    
                    // The prefab comes from carSpawnIndex, not the slot; it advances 1 to 3 each
                    // spawn and returns to 0 once it reaches 20.
                    int index = carSpawnIndex;
                    carSpawnIndex += Random.Range(1, 4);

                    if (carSpawnIndex >= cars.Length) {
                        carSpawnIndex = 0;
                    }

                    Vector3 pos = playerBus.position + playerBus.forward * Random.Range(500, 500 + spawnDistance);
                    pos = new Vector3(0, 0, pos.z);
                    pos += new Vector3(Random.Range(-10f, 31f), 0, 0);
                    Transform go = (Transform)Instantiate(carPrefabs[index], pos, carPrefabs[index].rotation);
                    numCars++;
                    // The car is told its slot so it can be removed from the right one.
                    go.GetComponent<AIMove>().setIndex(i);
                    go.GetComponent<AIMove>().setCloseDrive(false);
                    cars[i] = go;
                    break;
                }

            }
        }

        // Faster buses spawn sooner: at speed 200 the wait is 2 - 200 * 0.0025 = 1.5 seconds.
        carSpawnTime = Time.time + (carSpawnInterval - GameManager.ins.getSpeed() * 0.0025f);
    }

    void Update()
    {
        updateRoads();
    }

    /// <summary>
    /// Returns the first car, in slot order, that is ahead of self by at most 25 units in z and
    /// within 8 units in x; otherwise it returns the bus if it is at most 12 ahead and within 10 in
    /// x, or null.
    /// </summary>
    public Transform getCollider(Transform self)
    {
        Transform a = null;

        for (int i = 0; i < cars.Length; i++)
        {
            Transform tmp = cars[i];

            if (tmp == null) {
                continue;
            }
            if (tmp == self) {
                continue;
            }
            if (tmp.position.z <= self.position.z) {
                continue;
            }
            if (tmp.position.z - self.position.z > 25) {
                continue;
            }
            if (tmp.position.x - self.position.x > 8 || tmp.position.x - self.position.x < -8) {
                continue;
            }

            return tmp;
        }

        Transform t = GameManager.ins.getBus();

        if (t.position.z > self.position.z) {

            if (t.position.z - self.position.z <= 12) {

                if (t.position.x - self.position.x > -10) {

                    if (t.position.x - self.position.x < 10) {
                        a = t;

                        // At speed 100 or more, a pass within 9 units in x counts as a near miss,
                        // once per car until its close-drive flag is cleared.
                        if (GameManager.ins.getSpeed() >= 100) {

                            if (t.position.x - self.position.x > -9) {

                                if (t.position.x - self.position.x < 9) {

                                    if (!self.GetComponent<AIMove>().isCloseDrive()) {
                                        int gpoints = 0;
                                        string combopoints = string.Empty;

                                        // Near misses within 2 seconds of the last one build a
                                        // combo: the third in a row gives 100 * 3 = 300 points, 6
                                        // money and the text "Combo 3X" with "+300".
                                        if (comboTime > Time.time) {
                                            combos++;
                                            gpoints = 100 * combos;
                                        } else {
                                            gpoints = 100;
                                            combos = 1;
                                        }

                                        if (combos > 1) {
                                            combopoints = "Combo " + (combos).ToString() + "X\n+" + gpoints.ToString();
                                        } else {
                                            combopoints = "+" + gpoints.ToString();
                                        }

                                        GameManager.ins.addScore(gpoints);
                                        GameManager.ins.addMoney(gpoints / 50);
                                        WarningTextManager.ins.printFeedback(combopoints, true, 2);

                                        self.GetComponent<AIMove>().setCloseDrive(true);
                                        comboTime = Time.time + 2;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return a;
    }
}
