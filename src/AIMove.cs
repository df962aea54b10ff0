using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AIMove : MonoBehaviour
{
    public Transform[] wayPoints;
    public bool reverse;
    public float speed;
    private float turnSpeed = 2.0f;
    private float realSpeed;
    private int currentWayPoint;
    private bool bStop;
    private Vector3 targetLookAtPoint;
    private float moveTime;
    private float collisionTime;
    Vector3 targetLane;
    private float trafficLightsCounter;
    private bool collision;
    private float busLaneTime;
    private float nextBusLaneTime;
    private float laneChangeTime;
    private float wayPointRotateTime;
    private float wayPointStartTime;
    private Transform playerBus;
    private AICollision aiCol;
    private float cloneTime;
    private bool started;
    private Vector3 wp;
    private Vector3 wpLeft;
    private Vector3 wpRight;
    private int index;
    private float checkRemoveTime;
    private float checkCollisionTime;
    private Transform tr;
    private bool closeDrive;
    private float rePositionTime;

    // Start is called just before any of the Update methods is called the first time.
    void Start()
    {
        started = true;
        bStop = false;
        // Index in 0..wayPoints.Length-1; the int Random.Range excludes its upper bound.
        currentWayPoint = Random.Range(0, wayPoints.Length);
        // realSpeed is the cruise target between 30 and 45; speed starts at 0 and ramps up through
        // smoothAccel.
        realSpeed = Random.Range(30f, 45f);
        speed = 0;
        initPlayerBus();
        placeCar();
        moveTime = 0;
        collisionTime = 0;
        trafficLightsCounter = 0;
        collision = false;
        busLaneTime = 0;
        nextBusLaneTime = 0;
        laneChangeTime = 0;
        wayPointRotateTime = 0;
        // A range of 0 to 0 adds nothing, so this equals the start time.
        wayPointStartTime = Time.time + Random.Range(0f,0f);
        // Lane targets lie 5000 units ahead, so they act as headings more than destinations; the
        // side ones sit 200 units off, about 2.3 degrees.
        wp = transform.position+transform.forward*5000;
        wpLeft = transform.position + transform.forward * 5000 + transform.right * -200;
        wpRight = transform.position + transform.forward * 5000 + transform.right * 200;
        targetLane = wp;
        checkRemoveTime = 0;
        checkCollisionTime = 0;
        closeDrive = false;
        rePositionTime = 0;

        // Needs an AICollision on the same object; checkCollision uses it without a null check.
        aiCol = transform.GetComponent<AICollision>();
    }

    public void setCurrentWayPoint(int wp)
    {
        currentWayPoint = wp;
    }

    public void setCloneTime(float cTime)
    {
        cloneTime = cTime;
    }

    public void setIndex(int i)
    {
        index = i;
    }

    public bool isCloseDrive()
    {
        return closeDrive;
    }

    public void setCloseDrive(bool bclose)
    {
        closeDrive = bclose;
    }

    IEnumerator initTrafficDensity()
    {
        // Clones carry this name, so only an original spawns copies, four at most since i runs 1
        // to 4.
        if (transform.name == "Clone") /// If this car has been cloned
            yield break; /// Don't do any cloning

        // A car still under half its cruise speed waits one extra second before the first copy.
        if (speed < realSpeed * 0.5f)
            yield return new WaitForSeconds(1);

        for (int i = 1; i<5; i++)
        {
            Transform clone = Instantiate(transform, transform.position, transform.rotation) as Transform; /// Clone this car
            clone.position = new Vector3(transform.position.x, 1000, transform.position.z); /// Relocate to somewhere in the sky
            clone.name = "Clone"; /// Assign name

            clone.GetComponent<AIMove>().setCloneTime(Time.time + 30);
            clone.GetComponent<AIMove>().setCurrentWayPoint(currentWayPoint);
            // Random.Range(1, 1f) gives 1, so copies come 2 seconds apart.
            yield return new WaitForSeconds(1 + Random.Range(1, 1f));
        }
    }

    /// <summary>
    /// Initialize player bus Transform
    /// </summary>
    private void initPlayerBus()
    {
        playerBus = GameManager.ins.getBus();
    }

    /// <summary>
    /// Place the car in the road
    /// </summary>
    private void placeCar()
    {
        transform.position = new Vector3(transform.position.x, 1.3f, transform.position.z);
    }

    /// <summary>
    /// Get the real speed of this car
    /// </summary>
    /// <returns></returns>
    public float getRealSpeed()
    {
        return realSpeed;
    }

    /// <summary>
    /// Set the real speed of the car
    /// </summary>
    /// <param name="speed"></param>
    public void setRealSpeed(float speed)
    {
        realSpeed = speed;
    }

    /// <summary>
    /// Get the current speed
    /// </summary>
    /// <returns></returns>
    public float getSpeed()
    {
        return speed;
    }

    /// <summary>
    /// Make the car stop slowly
    /// </summary>
    public void stopSlowly()
    {
        bStop = true;
    }

    /// <summary>
    /// Make the car stop immediately
    /// </summary>
    public void stop()
    {
        bStop = true;
        // Only a car above 60% of cruise speed is cut, by 40%: cruise 40 at speed 30 drops to 18,
        // while speed 20 is left to smoothBrake.
        if (speed > realSpeed * 0.6f)
        {
            speed *= 0.6f;
        }
    }

    /// <summary>
    /// Make the car stop at red light
    /// </summary>
    public void stopAtRedLight()
    {
        bStop = true;
    }

    /// <summary>
    /// Allow the car to pass through
    /// </summary>
    public void startMove()
    {
        bStop = false;
    }

    /// <summary>
    /// Allow the car to pass through after specified duration (used as collision avoidance)
    /// </summary>
    /// <param name="mt"></param>
    public void startMoveInTime(float mt)
    {
        // Acts only on a stopped car with no delay window running; a second call inside the window
        // is ignored.
        if (!bStop)
            return;

        if (moveTime > Time.time)
            return;

        // bStop clears at once; the delay lives in moveTime, which nextWayPoint treats as braking
        // time.
        moveTime = Time.time + mt;
        startMove();
    }

    /// <summary>
    /// Get current collision time
    /// </summary>
    /// <returns></returns>
    public float getCollisionTime()
    {
        return collisionTime;
    }

    /// <summary>
    /// Set current collision time
    /// </summary>
    /// <param name="ct"></param>
    public void setCollisionTime(float ct)
    {
        collisionTime = ct;
    }

    /// <summary>
    /// Turn the car to face the next waypoint
    /// </summary>
    private void turnToWayPoint()
    {
        targetLookAtPoint = targetLane - transform.position;

        targetLookAtPoint = new Vector3(targetLookAtPoint.x, transform.position.y, targetLookAtPoint.z);
        turnSpeed = 2f;
        
        targetLookAtPoint.Normalize();
        // Turns a fraction 2*deltaTime of the way per frame, about 3.3% at 60 fps, so heading
        // changes are gradual.
        targetLookAtPoint = Vector3.Slerp(transform.forward, targetLookAtPoint, Time.deltaTime * turnSpeed);

        // LookAt needs a point, so the blended direction is added back onto the position.
        targetLookAtPoint += transform.position;
        transform.LookAt(targetLookAtPoint);

        // Only yaw is kept, so the car stays level whatever pitch LookAt produced.
        transform.eulerAngles = new Vector3(0,transform.eulerAngles.y,0);
    }

    /// <summary>
    /// Set trafic lights counter
    /// </summary>
    /// <param name="counter"></param>
    public void setTrafficLightsCounter(float counter)
    {
        trafficLightsCounter = counter;

        // Values of 2 or below are replaced by 28.
        if (trafficLightsCounter <= 2)
            trafficLightsCounter = 28f;
    }

    /// <summary>
    /// deccelerate the car gradually
    /// </summary>
    private void smoothBrake()
    {
        // Frame-based: at 60 fps speed falls to about 16% after one second (0.97^60), and it never
        // reaches exactly zero.
        speed *= 0.97f;
    }

    /// <summary>
    /// Accelerate the car gradually
    /// </summary>
    private void smoothAccel()
    {
        // Adds 15% of cruise speed per second: cruise 40 gains 6 per second, about 6.7 s from
        // rest.
        if (speed < realSpeed)
            speed += realSpeed * Time.deltaTime * 0.15f;

        // Also pulls speed down at once when realSpeed has been lowered below it.
        if (speed > realSpeed)
            speed = realSpeed;
    }

    /// <summary>
    /// Check if this car is in a collision
    /// </summary>
    private void checkCollision()
    {
        collision = aiCol.checkCollision();
    }

    /// <summary>
    /// Turn the car towards 0 degrees Y axis
    /// </summary>
    /// <returns></returns>
    private IEnumerator faceForward()
    {
        // Only yaw within 60 degrees of 0 is nudged, by Time.deltaTime degrees toward 0; other
        // headings are left alone.
        if (transform.eulerAngles.y > 300 && transform.eulerAngles.y < 359.001f)
        {
            transform.eulerAngles += new Vector3(0, Time.deltaTime * 1f, 0);
            yield return new WaitForSeconds(0.1f);
        }
        else
        if (transform.eulerAngles.y > 0.001f && transform.eulerAngles.y < 60)
        {
            transform.eulerAngles -= new Vector3(0, Time.deltaTime * 1, 0);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Force the car to move forward
    /// </summary>
    private void forceForward()
    {
        // Yaw is set to 0 for a moment so transform.forward points along world +Z; the target then
        // lies straight down the road, and the real rotation is restored. The lane blocks below
        // use the same step.
        var tmp = transform.eulerAngles;
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
        wp = transform.position + transform.forward * 5000;
        transform.eulerAngles = tmp;
        targetLane = wp;

        StartCoroutine(faceForward()); /// Turn it forward
    }

    /// <summary>
    /// Select the lane to move
    /// </summary>
    private void selectLane()
    {
        // The road spans x -10 to 30; a car past an edge that still aims further out is re-aimed
        // straight and put back on the edge.
        if (transform.position.x > 30 && targetLane == wpRight) /// Too right
        {
            forceForward();
            transform.position = new Vector3(30, transform.position.y, transform.position.z); /// Move to the right lane
        }
        else
        if (transform.position.x < -10 && targetLane == wpLeft) /// Too left
        {
            forceForward();
            transform.position = new Vector3(-10, transform.position.y, transform.position.z);
        }

        // A new lane is drawn at most once per nextBusLaneTime window.
        if (nextBusLaneTime > Time.time)
            return;

        // Values 1 to 9 pass, so a lane is picked nine times in ten.
        int rn = Random.Range(0, 10); /// Otherwise select next lane
        
        if (rn > 0) /// Right lane?
        {
            busLaneTime = Time.time + Random.Range(10f, 30f); /// Use the left or middle lane for some time (to give room for the bus to pass)

            // Picks 1, 2 or 3. Above x 20 a +x target becomes -x, and below x 0 the reverse,
            // keeping the car on the road.
            int lane = Random.Range(1, 4); /// Select lane
            if (transform.position.x > 20 && lane == 2)
                lane = 3;
            else
                if (transform.position.x < 0 && lane == 3)
                    lane = 2;

            // A car already on a side target goes back to straight before it may shift again.
            if (targetLane != wp)
                lane = 1;

            if (lane == 1) /// Right lane
            {
                var tmp = transform.eulerAngles;
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
                wp = transform.position + transform.forward * 5000;
                transform.eulerAngles = tmp;
                targetLane = wp;
            }
            else
                if (lane == 2) /// Middle lane
                {
                    var tmp = transform.eulerAngles;
                    transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
                    // An offset of 300 to 600 at 5000 ahead is a heading of about 3.4 to 6.8
                    // degrees.
                    wpRight = transform.position + transform.forward * 5000 + transform.right * Random.Range(300f, 600f);
                    transform.eulerAngles = tmp;
                    targetLane = wpRight;
                }
                else
                    if (lane == 3) /// Left lane
                    {
                        var tmp = transform.eulerAngles;
                        transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
                        wpLeft = transform.position + transform.forward * 5000 + transform.right * Random.Range(300f, 600f) * -1;
                        transform.eulerAngles = tmp;
                        targetLane = wpLeft;
                    }
        }

        // While on a side target the next draw comes sooner, 3 to 6 s, so the car straightens
        // sooner.
        if (targetLane != wp) /// Shorten next bus lane time
            nextBusLaneTime = Time.time + Random.Range(3f, 6f);
        else 
            nextBusLaneTime = Time.time + Random.Range(3f, 9f);
    }

    public void changeLane()
    {
        // Lane changes through this call are at least 10 seconds apart.
        if (laneChangeTime > Time.time)
            return;

        // A call inside an active busLaneTime window only resets the timers and keeps the current
        // target.
        if (busLaneTime > Time.time)
        {
            busLaneTime = 0;
            nextBusLaneTime = Time.time + Random.Range(5f, 10f);
            laneChangeTime = Time.time + 10; /// Avoid frequent lane changes
            return;
        }

        busLaneTime = Time.time + Random.Range(10f, 30f);
        nextBusLaneTime = Time.time + Random.Range(5f, 10f);

        int lane = Random.Range(1, 4);
        // Past a road edge, a pick toward that edge falls back to straight.
        if (transform.position.x > 30 && lane == 2)
            lane = 1;
        else
        if (transform.position.x < -10 && lane == 3)
            lane = 1;

        if (lane == 1) /// Right lane
        {
            var tmp = transform.eulerAngles;
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
            wp = transform.position + transform.forward * 5000;
            transform.eulerAngles = tmp;
            targetLane = wp;
        }
        else
        if (lane == 2) /// Middle lane
        {
            var tmp = transform.eulerAngles;
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
            wpRight = transform.position + transform.forward * 5000 + transform.right * 300;
            transform.eulerAngles = tmp;
            targetLane = wpRight;
        }
        else
        if (lane == 3) /// Left lane
        {
            var tmp = transform.eulerAngles;
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
            wpLeft = transform.position + transform.forward * 5000 + transform.right * -300;
            transform.eulerAngles = tmp;
            targetLane = wpLeft;
        }

        laneChangeTime = Time.time + 10; /// Avoid frequent lane changes
    }

    /// <summary>
    /// Get the distance between this car and the player bus
    /// </summary>
    /// <returns></returns>
    private float getPlayerBusDistance()
    {
        // Fetched again when the reference is null or the bus object has been destroyed.
        if (playerBus == null)
            initPlayerBus();

        return (playerBus.position - transform.position).magnitude;
    }

    /// <summary>
    /// Get the initial waitpoint
    /// </summary>
    /// <returns></returns>
    public float getWayPointStartTime()
    {
        return wayPointStartTime;
    }

    /// <summary>
    /// Move to next waypoint
    /// </summary>
    private void nextWayPoint()
    {
        if (playerBus == null)
            initPlayerBus();

       selectLane();

        checkCollision();
        if (speed < 1 && collision)
            collisionTime += Time.deltaTime;

        if (!collision)
            startMove();

        if (bStop)
        {
            smoothBrake();
            return;
        }

        if (moveTime > Time.time)
        {
            smoothBrake();
            return;
        }

        if (collision)
        {
            smoothBrake();
            return;
        }
        
        smoothAccel();

        if (Vector3.Distance(targetLane, transform.position) < Time.deltaTime * speed)
        {
            if (reverse)
                currentWayPoint--;
            else
                currentWayPoint++;

            // The index wraps in both directions, so forward and reverse routes loop.
            if (currentWayPoint == wayPoints.Length)
                currentWayPoint = 0;
            else
                if (currentWayPoint == -1)
                currentWayPoint = wayPoints.Length - 1;
        }

        turnToWayPoint();

        float dist = speed * Time.deltaTime;

        if (wayPointRotateTime < Time.time)
        {
            transform.position = Vector3.MoveTowards(transform.position, targetLane, dist);
            collisionTime = 0;
        }

        // Same height pin and road clamp as in moveForward.
        transform.position = new Vector3(transform.position.x, 1.3f, transform.position.z);

        if (transform.position.x > 30)
            transform.position = new Vector3(30, transform.position.y, transform.position.z);
        else
        if (transform.position.x < -10)
            transform.position = new Vector3(-10, transform.position.y, transform.position.z);
    }

    /// <summary>
    /// Driving update per frame
    /// </summary>
    void Update()
    {
        /// Move forward when game is running
        /// Otherwise, turn off AI cars

        if (GameManager.ins.state == GameManager.State.Running)
            moveForward();
        else
        if (GameManager.ins.state == GameManager.State.Failed) /// Stop all AI cars when game over
        {
            // Speed drops to zero on failure, while rePosition below still runs every frame.
            speed = 0;
            
        }

        rePosition();
    }

    /// <summary>
    /// Move forward AI
    /// </summary>
    private void moveForward()
    {
        if (playerBus == null)
            initPlayerBus();

        // Cars more than 1000 units from the bus do not move, steer or change speed.
        if ((playerBus.position - transform.position).magnitude > 1000) /// Aircar optimisation
            return;

        /// Select the lane (left or right)
        selectLane();
        turnToWayPoint();

        /// Collision detection
        Vector3 previousPos = transform.position;
        float dist2 = speed * Time.deltaTime;
        // The step is taken before the check so previousPos can undo it.
        transform.position = Vector3.MoveTowards(transform.position, targetLane, dist2);
        // getCollider is polled at most every 0.1 s; tr keeps the last answer in between, so
        // braking can last up to 0.1 s after the way clears.
        if (checkCollisionTime < Time.time)
        {
            tr = InfiniteRoadManager.ins.getCollider(transform);
            checkCollisionTime = Time.time + 0.1f; /// Collision Detection frequency
        }

        if (tr != null || bStop)
        {
            smoothBrake();
            // Within 12 units the step is undone, so the car holds position while its speed keeps
            // decaying.
            if (tr != null && (tr.position - transform.position).magnitude <= 12f)
            {
                transform.position = previousPos; /// Fake AI pause and wait for player to avoid collision
            }
        }
        else
        {
            smoothAccel();
        }

        // Y is pinned to 1.3 and x clamped to -10..30 after every move.
        transform.position = new Vector3(transform.position.x, 1.3f, transform.position.z);

        if (transform.position.x > 30)
            transform.position = new Vector3(30, transform.position.y, transform.position.z);
        else
        if (transform.position.x < -10)
            transform.position = new Vector3(-10, transform.position.y, transform.position.z);
    }

    /// <summary>
    /// Move left
    /// </summary>
    private void moveLeft()
    {
        var tmp = transform.eulerAngles;
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
        wpLeft = transform.position + transform.forward * 5000 + transform.right * (-300);
        transform.eulerAngles = tmp;
        targetLane = wpLeft;
    }

    /// <summary>
    /// Move right
    /// </summary>
    private void moveRight()
    {
        var tmp = transform.eulerAngles;
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
        wpRight = transform.position + transform.forward * 5000 + transform.right * (300);
        transform.eulerAngles = tmp;
        targetLane = wpRight;
    }

    /// <summary>
    /// Check if an AI car should be removed
    /// </summary>
    private void checkRemove()
    {
        if (checkRemoveTime > Time.time)
            return;

        if (playerBus.position.z > transform.position.z)
        {
            if (playerBus.position.z - transform.position.z > 80)
            {
                InfiniteRoadManager.ins.removeCar(index);
            }
        }

        // Same 5% cruise cut as in rePosition for cars up to 80 units behind; beyond 80 the car is
        // removed by index.
        if (playerBus.position.z > transform.position.z)
        {
            if (playerBus.position.z - transform.position.z <= 80)
            {
                realSpeed *= 0.95f;
            }
        }

        checkRemoveTime = Time.time + 0.5f; /// Every 0.5 second
    }

    /// <summary>
    /// Check if this AI car need to be repositioned to the back of player bus
    /// </summary>
    private void rePosition()
    {
        if (rePositionTime > Time.time)
            return;

        // Only z is compared. A car more than 100 units behind the bus is handed to rePositionCar.
        if (playerBus.position.z > transform.position.z)
        {
            if (playerBus.position.z - transform.position.z > 100)
            {
                InfiniteRoadManager.ins.rePositionCar(transform);
            }
        }

        if (playerBus.position.z > transform.position.z)
        {
            // Within 80 units behind, cruise speed loses 5% per check, compounding: 40 becomes
            // about 24 after ten checks. Between 80 and 100 behind nothing changes.
            if (playerBus.position.z - transform.position.z <= 80)
            {
                realSpeed *= 0.95f;
            }
        }

        // A random interval of 0.5 to 1 s spreads the checks of different cars over frames.
        rePositionTime = Time.time + Random.Range(0.5f, 1f); /// Every 0.5 to 1 second
    }



}
