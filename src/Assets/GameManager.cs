/*
 * Runs one bus-driving session as a per-frame state machine: Start spawns the chosen bus prefab at
 * "StartPoint_1", finds HUD objects by name and opens the startup window, and Update then
 * dispatches on state (Started once, then Running, then Success or Failed). While running, Update
 * applies held steering and camera looks, and FixedUpdate turns tilt, button or wheel input into
 * sideways velocity inside fixed x bounds and turns forward travel into distance, money and score.
 * Bus stop triggers call busStopEnter, busStopStay and busStopExit; once both parking spots are
 * occupied at low speed, startLoadingPassengers hands work to a BusStopManager, whose callbacks
 * advance to the next stop. Session money and XP stay apart from the PlayerPrefs totals until
 * saveStats or saveOldStats writes them. Other scripts reach this object through the static ins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;

public class GameManager : MonoBehaviour 
{
	
	/// <summary>
	/// Update runs a handler only for Started, Running, Success and Failed, so in Paused and
	/// StartupWindow the session logic stands still while the input callbacks still respond.
	/// </summary>
	public enum State
	{
		Paused,
		StartupWindow,
		Started,
        Running, 
		Success,
		Failed
	};
	
	/// <summary>
	/// Prefabs of the selectable buses, indexed by the "selectedVehicle" preference. The field
	/// below holds the instance spawned from one of them.
	/// </summary>
	public Transform[] buses;
	Transform bus;
	
	public AudioClip turnSignal;
	
	/// <summary>
	/// Door and lamp transforms found under fixed child paths in initBus. Any lamp may be missing,
	/// so every lamp change goes through toggleRenderer, which skips null.
	/// </summary>
	Transform busDoors;	
	Transform brakeLampL;
	Transform brakeLampR;
	Transform signalLampL;
	Transform signalLampR;
	Transform brakeLampL2;
	Transform brakeLampR2;
	Transform signalLampL2;
	Transform signalLampR2;
	Transform reverseLampL;
	Transform reverseLampR;

	int selectedBus = 0;	
	/// <summary>
	/// 1 is forward and -1 reverse. The value 0 exists only in Start, before the first gearForward
	/// call.
	/// </summary>
	int gear;
	GameObject gearForwardImage;
	GameObject gearBackwardImage;
	GameObject doorOpenImage;
	GameObject doorCloseImage;
	GameObject doorButtonAlertImage;
	
	Button leftSignalButton;
	Button rightSignalButton;
	
	Image damageBar;
	Image steerLeftImage;
	Image steerRightImage;

    /// <summary>
    /// Set in Awake, so other objects can use it from their own Start. If a second GameManager
    /// wakes up, it replaces the first.
    /// </summary>
    public static GameManager ins;
	public State state;
    /// <summary>
    /// Holds the state that setState replaced, which lets restorePreviousState swap back out of a
    /// pause.
    /// </summary>
    private State prevState;
	Camera cam;

	/// <summary>
	/// True while a look button is held. After release, lookStopTime is set 5 seconds ahead, and
	/// until then stopLook eases the camera back to the forward view.
	/// </summary>
	bool camLookLeft;
	bool camLookRight;
	float lookStopTime;
	
	int parkingSpots;
	bool loadingPassengers;
	
	/// <summary>
	/// Session earnings start at zero. The saved values are the totals loaded from PlayerPrefs, and
	/// saveStats writes their sum.
	/// </summary>
	public int money;
	public int savedMoney = 0;
	public int score;
	public int topScore;
	public float scoreF;
	public int xp;
	public int savedXP = 0;

	/// <summary>
	/// Distance grows by half of each forward z change, and prevPosZ is the z value at the last
	/// sample.
	/// </summary>
	public float travelDistance;
	public float topTravelDistance;
	float prevPosZ;
	float travelDistanceUpdateTime;
    float distanceMoney;

	/// <summary>
	/// Running totals of the penalties, kept as positive numbers even though the money and XP
	/// themselves are reduced.
	/// </summary>
	public int trafficViolationMoney;
	public int trafficViolationXP;
	
	float speedLimitTime;
	
	bool doorOpened = false;
	bool canLoadPassenger = false;
	
	bool doorAlerting = false;
	
	/// <summary>
	/// The left and right flags keep their blink loops running. bTurnSignal turns true on the first
	/// blink and makes any later start of a blink loop exit until a stop call clears it.
	/// bSignalLock is set by a strong turn at speed and cancels both signals when the steering
	/// returns to centre.
	/// </summary>
	bool bSignalLeft = false;
	bool bSignalRight = false;
	bool bTurnSignal = false;
	public bool bSignalLock = false;
	
	BusStopManager currentBusStopManager;
	int currentLevel;
	int currentBusStopIndex = 0;
	Transform currentBusStop;
	Transform nextBusStop;
	
	float busStopPointerTime;
	public Transform busStopPointer;
	
	GameObject startPoint;
	
	int passengersLoaded;
	int busStopsCompleted;
	
	bool bLastBusStop;
	
	/// <summary>
	/// Each flag is true while the bus is inside the named parking trigger. Passengers can be
	/// loaded only while both are true.
	/// </summary>
	bool bParkingSpot1 = false;
	bool bParkingSpot2 = false;
	
	/// <summary>
	/// Seconds left, lowered by one each second in onGameRunning. timerUpdateTime is when the next
	/// drop is due.
	/// </summary>
	float timer;
	float timerUpdateTime;

	float brakeTime;
	float nextHarshBrakeTime;

    GameObject gas;
	GameObject brake;
	
	/// <summary>
	/// Kept from 0 to 100. The damage bar is drawn 2 pixels wide per point.
	/// </summary>
	public float damage = 0;
	float nextDamageTime;
	
	/// <summary>
	/// Signed steering amount, negative for left. Buttons build it up a little each frame, and the
	/// wheel sets it directly within -1..1.
	/// </summary>
	public float steer = 0;
	
	public bool randomMission = false;
	public bool freeDriving = false;
	
	/// <summary>
	/// 0 steers by device tilt, 1 by the on-screen left and right buttons, and 2 by the steering
	/// wheel control. showSteeringControl shows the matching UI.
	/// </summary>
	public int steeringControl = 0;
	public bool bSteerLeft = false;
	public bool bSteerRight = false;
	public bool bSteerLeftWheel = false;
	public bool bSteerRightWheel = false;
	
	/// <summary>
	/// The collider last passed to setCollider. giveDamage ignores the hit while it belongs to the
	/// bus itself or its trailer.
	/// </summary>
	Collider col = null;

	/// <summary>
	/// Play time carried over from earlier sessions through "timePlayed". It is written once per
	/// session, and timeSaved guards that write.
	/// </summary>
	float timePlayed;
	bool timeSaved;
	
	/// <summary>
	/// Each session counts toward the interstitial schedule at most once. bannerShown likewise lets
	/// the banner be shown only once.
	/// </summary>
	bool fullScreenAdsShown;
	bool bannerShown;
	
	InterstitialAd interstitial;
	BannerView bannerView;
	string androidBannerID;
	string androidInterstitialID;
	string iosBannerID;
	string iosInterstitialID;
	
	float steeringSensitivity;
	
	/// <summary>
	/// Forward z speed that onGameRunning keeps as a floor while running.
	/// </summary>
	float cruiseSpeed;

	/// <summary>
	/// Counts up the frames' time after failure, so the fail window appears one second later.
	/// </summary>
	float failScreenTime;

	/// <summary>
	/// Sideways factor for one frame, limited to ±0.05 and multiplied by twice the speed to get
	/// lateral velocity.
	/// </summary>
	float moveHorizontal;

	/// <summary>
	/// Assigns the ad unit ids before any Start runs. initBanner and initInterstitial read only the
	/// Android pair.
	/// </summary>
	void Awake()
	{
		ins = this;
		androidBannerID = "YOUR_ANDROID_BANNER_AD_UNIT_ID";
		androidInterstitialID = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
		
		iosBannerID = "YOUR_IOS_BANNER_AD_UNIT_ID";
		iosInterstitialID = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
	}

	/// <summary>
	/// The order matters here: the level and random-mission setup must come before getNextBusStop,
	/// and initBus must run before setSteeringControl, gearForward and closeDoors, which send
	/// messages to the bus or use its doors. The session starts in StartupWindow, where nothing
	/// moves until startGame.
	/// </summary>
	void Start () 
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
        currentLevel = PlayerPrefs.GetInt("currentLevel", 1);
		
		timePlayed = PlayerPrefs.GetFloat("timePlayed", 0f);
		timeSaved = false;
		
		// Best distance and top score are stored per level by appending the level number to the
		// key, for example "topScore3".
		topTravelDistance = PlayerPrefs.GetFloat("topTravelDistance" + currentLevel.ToString(), 0f);
        travelDistance = 0f;
        DistanceText.ins.updateDistance("0.00");

		// The default of 1 means a first score has to reach at least 2 before saveStats records a
		// new top score.
		topScore = PlayerPrefs.GetInt("topScore" + currentLevel.ToString(), 1);
		score = 0;
		ScoreText.ins.updateScore(score);
		
		currentBusStopIndex = 0;
		
		selectedBus = PlayerPrefs.GetInt("selectedVehicle", 0);
		
		camLookLeft = false;
		camLookRight = false;
		cam = null;
		lookStopTime = 0;
		
		parkingSpots = 0;
		loadingPassengers = false;
		
		speedLimitTime = 0;
		
		doorOpened = false;
		canLoadPassenger = false;
		
		doorAlerting = false;
		
		bSignalLeft = false;
		bSignalRight = false;
		bTurnSignal = false;
		bSignalLock = false;
		
		busStopPointerTime = 0;
		steer = 0;

		passengersLoaded = 0;
		busStopsCompleted = 0;
		
		bLastBusStop = false;
		
		bParkingSpot1 = false;
		bParkingSpot2 = false;

		bSteerLeft = false;
		bSteerRight = false;
		bSteerLeftWheel = false;
		bSteerRightWheel = false;
		
		timerUpdateTime = 0f;

		failScreenTime = 0f;
		
		//for mobile, save param names are fixed
		savedMoney = PlayerPrefs.GetInt("money", 0);
		money = 0;
		MoneyText.ins.updateMoney(money);
		
		//for mobile, save param names are fixed
		savedXP = PlayerPrefs.GetInt("xp", 0);
		xp = 0;
		
		trafficViolationMoney = 0;
		trafficViolationXP = 0;

		startPoint = GameObject.Find("StartPoint_1");

		randomMission = PlayerPrefs.GetInt("randomMission", 0) == 1;
		freeDriving = PlayerPrefs.GetInt("freeDriving", 0) == 1;
		
		// A random mission has to set up its stops in LevelManager before the first stop is
		// fetched below.
		if (randomMission)
		{
			LevelManager.ins.initRandomMission();
		}
		
		// If no stop comes back, the state switches straight to Success.
		getNextBusStop();
		
		steeringControl = PlayerPrefs.GetInt("SteeringControl", 0);
		steerLeftImage = GameObject.Find("SteerLeft").GetComponent<Image>();
		steerRightImage = GameObject.Find("SteerRight").GetComponent<Image>();
		updateSteeringSensitivity();

		gas = GameObject.Find("Gas");
		brake = GameObject.Find("Brake");
		
		initBus();
		setSteeringControl(steeringControl);
		
		// Clearing the gear first stops gearForward from returning early, so it still switches off
		// the reverse lamps and sends setGear 1 to the bus.
		gear = 0;
		gearForwardImage = GameObject.Find("GearForward");
		gearBackwardImage = GameObject.Find("GearBackward");
		gearForward();
		
		doorOpenImage = GameObject.Find("DoorOpen");
		doorCloseImage = GameObject.Find("DoorClose");
		
		closeDoors();
		
		leftSignalButton = GameObject.Find("LeftSignalButton").GetComponent<Button>();
		rightSignalButton = GameObject.Find("RightSignalButton").GetComponent<Button>();
		
		damage = 0;
		damageBar = GameObject.Find("DamageBar").GetComponent<Image>();
		updateDamageBar();
		nextDamageTime = 0;
		
		// prevState starts equal to state, so an early restorePreviousState swaps in a valid
		// state.
		state = State.StartupWindow;
		prevState = state;
		
		brakeTime = 0;
		nextHarshBrakeTime =0;

		StartupWindow.ins.show(true);
		
		fullScreenAdsShown = false;
		bannerShown = false;

		cruiseSpeed = 20f;
		
		InfiniteRoadManager.ins.initRoads(currentLevel);
		InfiniteRoadManager.ins.initCars();
		
		initInterstitial();
		initBanner();
	}
	
	/// <summary>
	/// Releases the native ad objects when the scene object goes away.
	/// </summary>
	void OnDestroy()
	{
		if (interstitial != null)
		{
			interstitial.Destroy();
		}
		
		if (bannerView != null)
		{
			bannerView.Destroy();
		}
	}
	
	/// <summary>
	/// Only requests the banner ad. It stays out of view until showBanner runs from onGameStarted.
	/// </summary>
	void initBanner()
	{
		string bannerId = androidBannerID;
		
		// Create a 320x50 banner at the bottom of the screen.
		bannerView = new BannerView(bannerId, AdSize.Banner, AdPosition.Bottom);
		
		if (bannerView == null)
		{
			return;
		}
		
		AdRequest request = new AdRequest.Builder().Build();

		bannerView.LoadAd(request);
	}
	
	/// <summary>
	/// bannerShown is not cleared here, so a later showBanner call will not show the banner again.
	/// </summary>
	void hideBanner()
	{
		bannerView.Hide();
	}
	
	void showBanner()
	{
		if (bannerShown)
		{
			return;
		}
		
		bannerView.Show();
		bannerShown = true;
	}
	
	public void initInterstitial()
	{
		string interstitialId = androidInterstitialID;

		// Initialize an InterstitialAd.
		interstitial = new InterstitialAd(interstitialId);
		
		if (interstitial == null)
		{
			return;
		}
		
		// Create an empty ad request.
		AdRequest request = new AdRequest.Builder().Build();
		
		// Load the interstitial with the request.
		interstitial.LoadAd(request);
	}
	
	/// <summary>
	/// Shows a full-screen ad about once every three sessions, using a counter kept in PlayerPrefs.
	/// For example, a stored 1 becomes 2 and no ad is shown. Next time 2 becomes 3, and if the ad
	/// is loaded it is shown and 0 is saved. If it is not loaded, 3 is saved and the next session
	/// tries again at 4.
	/// </summary>
	public void showInterstitial()
	{
		if (fullScreenAdsShown)
		{
			return;
		}
		
		if (interstitial == null)
		{
			return;
		}
		
		int fullScreenAds = PlayerPrefs.GetInt("fullScreenAds", 0);
		fullScreenAds++;
		
		if (fullScreenAds >= 3 && interstitial.IsLoaded())
		{
			interstitial.Show();
			fullScreenAds = 0;
		}
		
		PlayerPrefs.SetInt("fullScreenAds", fullScreenAds);
		PlayerPrefs.Save();
		
		fullScreenAdsShown = true;
	}
	
	/// <summary>
	/// Skips the counter and the once-per-session guard, and shows only if an ad has already
	/// loaded.
	/// </summary>
	public void showInterstitialImmediate()
	{
		if (interstitial == null)
		{
			return;
		}
		
		if (interstitial.IsLoaded())
		{
			interstitial.Show();
		}
	}
	
	/// <summary>
	/// Before switching cameras, turns the old one toward the forward view. At speed 90 and 60 fps
	/// the slerp factor is 1.5, which Slerp clamps to 1, so the old camera snaps straight ahead.
	/// </summary>
	public void setCamera(Camera c)
	{
		if (cam != null)
			lookDirection(0, 90f);
		
		cam = c;
	}
	
	/// <summary>
	/// dir -1 aims the camera left of the bus, 1 aims it right and 0 aims it straight ahead. The
	/// target is the bus position plus vDir, and the driver camera uses much larger offsets so it
	/// turns toward a point far away.
	/// </summary>
	void lookDirection(int dir, float speed)
	{
		Vector3 vDir;
		
		if (dir != 0)
		{
			vDir = bus.transform.right * 20f * dir + bus.transform.forward * 3f;
			if (cam.name.Equals("DriverFrontPos"))
			{
				vDir = bus.transform.right * 300f * dir + bus.transform.forward * 100f;
			}
		}
		else
		{
			vDir = bus.transform.forward * 2f;
			
			GameObject busTrailer = GameObject.FindGameObjectWithTag("BusTrailer");
			// With a trailer attached, the rear cameras are moved each time to 34 units behind the
			// bus (forward*2 times -17) and 12 up. The top rear camera goes to 36 back and 16 up.
			if (busTrailer != null && cam.name.Equals("RearCamera") )
			{
				cam.transform.position = bus.transform.position + vDir * -17f + bus.transform.up * 12f;
			}
			else if (busTrailer != null && cam.name.Equals("RearTopcamera"))
			{
				cam.transform.position = bus.transform.position + vDir * -18f + bus.transform.up * 16f;
			}
			
			if (cam.name.Equals("DriverFrontPos"))
			{
				vDir = bus.transform.right * -1f + bus.transform.forward * 100f;
			}
		}
		
		Quaternion q = Quaternion.LookRotation(bus.transform.position + vDir - cam.transform.position);
		
		// Keeps the camera's current pitch and takes only the new yaw and roll, so looking
		// sideways never tilts the view up or down.
		q.eulerAngles = new Vector3(cam.transform.rotation.eulerAngles.x, q.eulerAngles.y, q.eulerAngles.z);
		
		// At speed 1 and 60 fps, each call covers about 1.7% of the remaining angle, which gives a
		// slow ease.
		cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, q, Time.deltaTime * speed);
	}

	public void lookLeft(bool look)
	{
		camLookLeft = look;
		
		if (look == false)
		{
			lookStopTime = Time.time + 5f;
		}
	}

	/// <summary>
	/// Eases the view forward each frame until 5 seconds after a look button was released, then
	/// stops touching the camera.
	/// </summary>
	public void stopLook()
	{
		if (lookStopTime < Time.time)
			return;
		lookDirection(0, 1f);
	}
	
	public void lookRight(bool look)
	{
		camLookRight = look;
		
		if (look == false)
		{
			lookStopTime = Time.time + 5f;
		}
	}
	
	/// <summary>
	/// Runs every Update. While the button is held, clearing lookStopTime cancels any pending ease
	/// back. When neither button is held, the left and right versions both call stopLook, so the
	/// ease back runs twice per frame.
	/// </summary>
	void startLookLeft()
	{
		if (camLookLeft == false)
		{
			stopLook();			
			return;
		}
		
		lookStopTime = 0;
		
		lookDirection(-1, 1f);
	}
	
	void startLookRight()
	{		
		if (camLookRight == false)
		{
			stopLook();
			
			return;
		}
		
		lookStopTime = 0;
		
		lookDirection(1, 1f);
	}
	
	public Transform getBus()
	{
		return bus;
	}
	
	public float getTravelDistance()
	{
		return travelDistance;
	}
	
	public float getTimePlayed()
	{
		return timePlayed;
	}
	
	public float getTimeLeft()
	{
		return timer;
	}
	
	/// <summary>
	/// For example, 125.4 seconds gives 2 minutes and 5 seconds, shown as "02:05". In free driving
	/// it always shows "00:00".
	/// </summary>
	public string getTimeLeftString()
	{
		
		int minutes = Mathf.FloorToInt(timer/60);
		int seconds = Mathf.FloorToInt(timer - minutes * 60);
		
		if (freeDriving)
		{
			minutes = 0;
			seconds = 0;
		}
		
		string timeText = string.Format("{0:00}:{1:00}", minutes, seconds);
		return timeText;
	}
	
	/// <summary>
	/// For example, 1234 distance units become "1.23".
	/// </summary>
	public string getDistanceStringKM()
	{
		float km = travelDistance/1000f;
		
		string distanceText = km.ToString("#0.00");
        return distanceText;
	}

	public int getCurrentLevel()
	{
		return currentLevel;
	}
	
	/// <summary>
	/// Setting the current state again does nothing, so prevState is not overwritten with the same
	/// value.
	/// </summary>
	public void setState(State st)
	{
		if (st == state)
			return;
		
		prevState = state;
		state = st;
	}

    /// <summary>
    /// Swapping rather than copying means a second call toggles straight back. It also releases the
    /// brake that pauseGame applied.
    /// </summary>
    public void restorePreviousState()
    {
		PauseWindow.ins.show(false);
		stopBrake();

        State tmp = state;
        state = prevState;
        prevState = tmp;
    }
	
	/// <summary>
	/// Paused runs no Update handler, so the cruise-speed floor stops, and startBrake slows the
	/// bus.
	/// </summary>
	public void pauseGame(bool showPauseWindow)
	{
		setState(State.Paused);
		if (showPauseWindow)
			PauseWindow.ins.show(true);
		
		startBrake();
	}

	public void showSettingsWindow(bool bshow)
	{
		SettingsWindow.ins.showSettings(bshow);
		if (bshow)
			pauseGame(false);
	}
	
	/// <summary>
	/// The bus must already exist, because the mode and sensitivity are sent to it by message.
	/// </summary>
	public void setSteeringControl(int sc)
	{
		steeringControl = sc;
		
		bus.SendMessage("setSteeringControl", steeringControl);
		bus.SendMessage("updateSteeringSensitivity");

		SteeringWheelManager.ins.updateSteeringSensitivity();

		showSteeringControl();
	}
	
	void showSteeringControl()
	{
		steerLeftImage.gameObject.SetActive(false);
		steerRightImage.gameObject.SetActive(false);
		
		SteeringWheelManager.ins.hide();
		
		if (steeringControl == 1)
		{
			steerLeftImage.gameObject.SetActive(true);
			steerRightImage.gameObject.SetActive(true);
		}
		else if (steeringControl == 2)
		{
			SteeringWheelManager.ins.show();
		}
	}
	
	public void updateSteeringSensitivity()
	{
		steeringSensitivity = PlayerPrefs.GetFloat("SteeringSensitivity", 1f);
	}
	
	/// <summary>
	/// After release, lets the steering return to centre: each frame it is multiplied by 0.9 -
	/// 0.7*deltaTime, about 0.888 at 60 fps, so 0.4 falls below 0.005 in about 37 frames. Any steer
	/// flag being set ends the loop at once. Afterwards the bus is straightened, and any signal
	/// locked by the turn is cancelled.
	/// </summary>
	IEnumerator resetSteer()
	{
		if (steeringControl == 2)
		{
			steer = 0;
		}
		
		while (bSteerLeft == false && bSteerRight == false && bSteerLeftWheel == false && bSteerRightWheel == false && (steer > 0.005f || steer < -0.005f))
		{
			steer *= 0.9f - 0.7f * Time.deltaTime;
			
			bus.SendMessage("setButtonSteer", steer);
			
			bus.eulerAngles = new Vector3(0, 360f + steer * 5f, 0);
			
			yield return new WaitForSeconds(0f);
		}
		
		bus.eulerAngles = new Vector3(0, 0, 0);
		
		bus.SendMessage("setButtonSteer", steer);
		
		if (bSignalLock)
		{    
			stopLeftSignal();
			stopRightSignal();
			bSignalLock = false;
		}
	}
	
	/// <summary>
	/// Clears every steer flag and the sideways velocity while keeping forward speed, then lets
	/// resetSteer bring steer back to centre.
	/// </summary>
	public void stopSteer()
	{
		if (steeringControl == 2)
			steer = 0;
		
		bSteerLeft = false;
		bSteerRight = false;
		bSteerLeftWheel = false;
		bSteerRightWheel = false;
		
		StartCoroutine(resetSteer());
		
		bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
		
		moveHorizontal = 0;
	}

	/// <summary>
	/// Called every Update while the left button is held. A rightward steer is first cut to 80%, so
	/// changing direction responds quickly. At sensitivity 1 and 60 fps, steer drops by 0.005 per
	/// frame and passes -0.4 after about 80 frames. Once past -0.4 above speed 1, the lock turns on
	/// so the signal cancels itself later.
	/// </summary>
	public void steerLeft()
	{	
		StopCoroutine(resetSteer());
		
		if (steer > 0)
			steer *= 0.8f;
		
		steer -= 0.3f * steeringSensitivity * Time.deltaTime;
		
		if (steer < -0.4f && getSpeed() > 1f)
		{
			bSignalLock = true;
		}
		
		bSteerLeft = true;

		bus.SendMessage("setButtonSteer", steer);
		
		// At 60 fps this is about -0.033. The -0.05 limit applies only when a frame takes longer
		// than 25 ms.
		moveHorizontal = -2f * Time.deltaTime;
		if (moveHorizontal < -0.05f)
		{
			moveHorizontal = -0.05f;
		}
		
		// Between x -11 and 31 the bus moves sideways at moveHorizontal times twice the speed, and
		// it yaws by steer*20 degrees, limited to 1.5 degrees.
		if (bus.position.x > -11f && bus.position.x < 31f)
		{
			bus.rigidbody.velocity = new Vector3(moveHorizontal * (getSpeed() * 2), 0f, bus.rigidbody.velocity.z);

			if (steer > 0.01f || steer < -0.01f)
			{
				float s = steer * 20f;
				
				if (s < -1.5f)
					s = -1.5f;
				
				bus.eulerAngles = new Vector3(0, 360f + s * 1f, 0);
			}
		}
		else if (moveHorizontal > 0.01f && bus.position.x >= 31f)
		{
			bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
			
			bus.eulerAngles = new Vector3(0, 0, 0);
			steer = 0;
		}
		else if (moveHorizontal < -0.01f && bus.position.x <= -11f)
		{
			bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
			
			bus.eulerAngles = new Vector3(0, 0, 0);
			steer = 0;
		}
		else
		{
			bus.rigidbody.velocity = new Vector3(moveHorizontal * (getSpeed() * 2), 0f, bus.rigidbody.velocity.z);
			bus.eulerAngles = new Vector3(0, 360f + steer * 10f, 0);
		}
	}
	
	/// <summary>
	/// Mirror of steerLeft for the right button, with the same damping, the +0.4 lock threshold and
	/// the same x bounds.
	/// </summary>
	public void steerRight()
	{
		StopCoroutine(resetSteer());
		
		if (steer < 0)
			steer *= 0.8f;
		
		steer += 0.3f * steeringSensitivity * Time.deltaTime;
		
		if (steer > 0.4f && getSpeed() > 1f)
		{
			bSignalLock = true;
		}
		
		bSteerRight = true;

		bus.SendMessage("setButtonSteer", steer);
		
		moveHorizontal = 2f * Time.deltaTime;
		if (moveHorizontal > 0.05f)
		{
			moveHorizontal = 0.05f;
		}
		
		if (bus.position.x > -11f && bus.position.x < 31f)
		{
			bus.rigidbody.velocity = new Vector3(moveHorizontal * (getSpeed() * 2), 0f, bus.rigidbody.velocity.z);

			if (steer > 0.01f || steer < -0.01f)
			{
				float s = steer * 20f;
				
				if (s > 1.5f)
					s = 1.5f;
				
				bus.eulerAngles = new Vector3(0, 360f + s * 1f, 0);
			}
		}
		else if (moveHorizontal > 0.01f && bus.position.x >= 31f)
		{
			bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
			
			bus.eulerAngles = new Vector3(0, 0, 0);
			steer = 0;
		}
		else if (moveHorizontal < -0.01f && bus.position.x <= -11f)
		{
			bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
			
			bus.eulerAngles = new Vector3(0, 0, 0);
			steer = 0;
		}
		else
		{
			bus.rigidbody.velocity = new Vector3(moveHorizontal * (getSpeed() * 2), 0f, bus.rigidbody.velocity.z);
			bus.eulerAngles = new Vector3(0, 360f + steer * 10f, 0);
		}
	}

	/// <summary>
	/// Straightens the bus at once, unlike stopSteer, which lets steer fade through resetSteer.
	/// </summary>
	public void stopSteerWheel()
	{
		bSteerLeft = false;
		bSteerRight = false;
		bSteerLeftWheel = false;
		bSteerRightWheel = false;

		bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
		
		moveHorizontal = 0;
		
		bus.eulerAngles = new Vector3(0, 0, 0);
	}

	/// <summary>
	/// The wheel gives the amount directly. Update calls this again with the current steer each
	/// frame, so the lock check keeps running while the wheel is held.
	/// </summary>
	public void steerLeftWheel(float amount)
	{	
		StopCoroutine(resetSteer());
		
		steer = amount;
		if (steer < -1f)
			steer = -1f;
		
		if (steer < -0.4f && getSpeed() > 1f)
		{
			bSignalLock = true;
		}
		
		bSteerLeftWheel = true;
		
		bus.SendMessage("setButtonSteer", steer);
	}
	
	public void steerRightWheel(float amount)
	{
		StopCoroutine(resetSteer());
		
		steer = amount;
		if (steer > 1f)
			steer = 1f;
		
		if (steer > 0.4f && getSpeed() > 1f)
		{
			bSignalLock = true;
		}
		
		bSteerRightWheel = true;
		
		bus.SendMessage("setButtonSteer", steer);
	}

	/// <summary>
	/// Negative amounts are allowed, so penalties can push session money below zero.
	/// </summary>
	public void addMoney(int amount)
	{
		money += amount;
		
		MoneyText.ins.updateMoney(money);
	}
	
	public void addScore(int amount)
	{
		score += amount;
		
		ScoreText.ins.updateScore(score);
	}
	
	void addXP(int amount)
	{
		xp += amount;
	}
	
	public void setCollider(Collider c)
	{
		col = c;
	}
	
	public void resetCollider()
	{
		col = null;
	}

	/// <summary>
	/// Hits within 2 seconds of the last counted one are ignored. Each counted hit adds 35 damage
	/// and takes 30 XP, so the third hit reaches 105, which is clamped to 100 and fails the
	/// session.
	/// </summary>
	public void giveDamage(float amount)
	{
		if (nextDamageTime > Time.time)
			return;
		
		if (freeDriving)
		{
			return;
		}
		
		if (col != null)
		{
			if (col.gameObject.CompareTag("PlayerBus") || col.gameObject.CompareTag("BusTrailer"))
			{
				return;
			}
		}

		damage += 35f;
		
		WarningTextManager.ins.printMessage("Crash!");
		addXP(-30);
		
		if (damage > 100)
		{
			damage = 100;
		}
		updateDamageBar();
		
		if (damage >= 100)
		{
			setState(State.Failed);
		}
		
		nextDamageTime = Time.time + 2;
	}
	
	void updateDamageBar()
	{
		damageBar.rectTransform.sizeDelta = new Vector2(damage * 2f, 23f);
	}
	
	public void toggleMinimap()
	{
		MiniMapManager.ins.toggleMiniMap();
	}
	
	public void OnSteeringWheelStartSteer()
	{
		SteeringWheelManager.ins.onStartSteer();
	}
	
	public void OnSteeringWheelSteer()
	{
		SteeringWheelManager.ins.onSteer();
	}
	
	public void OnSteeringWheelEnd()
	{
		SteeringWheelManager.ins.onEndSteer();
	}
	
	/// <summary>
	/// Works only on the success screen, because onGameSuccess has just saved timePlayed there.
	/// With at least 3600 seconds stored, it adds 50 to the saved money and 50 to the session
	/// money, and it resets the play-time counter.
	/// </summary>
	public void getOneHourMoneyBonus()
	{
		if (state != State.Success)
			return;
		
		float time = PlayerPrefs.GetFloat("timePlayed", 0f);
		if (time >= 3600)
		{
			int money = PlayerPrefs.GetInt("money", 0);
			money += 50;
			PlayerPrefs.SetInt("money", money);
			PlayerPrefs.Save();
			
			PlayerPrefs.SetFloat("timePlayed", 0f);
			PlayerPrefs.Save();
			
			timePlayed = 0f;
			
			this.money += 50;
			MoneyText.ins.updateMoney(savedMoney + this.money);
			
			SuccessWindow.ins.hideOneHourBonusButton();
			
			showInterstitialImmediate();
			
			FeedbackWindow.ins.show(true, "Congratulations! One Hour Play Bonus $50 has been added to your inventory. After every one hour of gameplay you will get a new bonus!");
		}
	}
	
	/// <summary>
	/// Same as the one-hour bonus, but the stored play time only has to reach 1200 seconds.
	/// </summary>
	public void getTwentyMinuteMoneyBonus()
	{
		if (state != State.Success)
			return;
		
		float time = PlayerPrefs.GetFloat("timePlayed", 0f);
		if (time >= 1200)
		{
			int money = PlayerPrefs.GetInt("money", 0);
			money += 50;
			PlayerPrefs.SetInt("money", money);
			PlayerPrefs.Save();
			
			PlayerPrefs.SetFloat("timePlayed", 0f);
			PlayerPrefs.Save();
			
			timePlayed = 0f;
			
			this.money += 50;
			MoneyText.ins.updateMoney(savedMoney + this.money);
			
			SuccessWindow.ins.hideTwentyMinuteBonusButton();
			
			showInterstitialImmediate();
			
			FeedbackWindow.ins.show(true, "Congratulations! Twenty Minute Play Bonus $50 has been added to your inventory. After every 20 minutes of gameplay you will get a new bonus!");
		}
	}
	
	/// <summary>
	/// Writes +100 money and +200 XP straight to PlayerPrefs and also raises the loaded totals, so
	/// a later saveStats keeps the bonus. The "oneTimeBonus" flag stops showOneTimeBonus from
	/// offering it again.
	/// </summary>
	public void getOneTimeBonus()
	{
		int money = PlayerPrefs.GetInt("money", 0);
		int xp = PlayerPrefs.GetInt("xp", 0);
		
		money += 100;
		xp += 200;
		
		savedMoney += 100;
		savedXP += 200;
		
		MoneyText.ins.updateMoney(savedMoney + this.money);
		
		PlayerPrefs.SetInt("money", money);
		PlayerPrefs.Save();
		
		PlayerPrefs.SetInt("xp", xp);
		PlayerPrefs.Save();
		
		PlayerPrefs.SetInt("oneTimeBonus", 1);
		PlayerPrefs.Save();
		
		BonusWindow.ins.show(false);
		
		showInterstitialImmediate();
		
		FeedbackWindow.ins.show(true, "Congratulations! $100 and 200 XP have been added to your inventory as a one-time welcome bonus.");
	}
	
	/// <summary>
	/// Writes loaded totals plus session earnings, the level score, and new bests only when they
	/// beat the stored ones. It unlocks the next level and adds this session's distance, money,
	/// score, passengers and stops to the lifetime totals.
	/// </summary>
	public void saveStats()
	{
		PlayerPrefs.SetInt("money", savedMoney + money);
		PlayerPrefs.Save();
		
		PlayerPrefs.SetInt("score" + currentLevel.ToString(), score);
		PlayerPrefs.Save();
		
		PlayerPrefs.SetInt("xp", savedXP + xp);
		PlayerPrefs.Save();
			
		if (score > topScore)
		{
			PlayerPrefs.SetInt("topScore" + currentLevel.ToString(), score);
			PlayerPrefs.Save();
		}
		
		if (travelDistance > topTravelDistance)
		{
			PlayerPrefs.SetFloat("topTravelDistance" + currentLevel.ToString(), travelDistance);
			PlayerPrefs.Save();
		}
		
		//unlock next level
		PlayerPrefs.SetInt("levelUnlocked" + (currentLevel + 1).ToString(), 1);
		PlayerPrefs.Save();
		
		float totalDistance = PlayerPrefs.GetFloat("totalDistanceTraveled", 0f);
		totalDistance += travelDistance;
		PlayerPrefs.SetFloat("totalDistanceTraveled", totalDistance);
		PlayerPrefs.Save();
		
		int totalMoney = PlayerPrefs.GetInt("totalMoneyEarned", 0);
		totalMoney += money;
		PlayerPrefs.SetInt("totalMoneyEarned", totalMoney);
		PlayerPrefs.Save();
		
		int totalScore = PlayerPrefs.GetInt("totalScoreEarned", 0);
		totalScore += score;
		PlayerPrefs.SetInt("totalScoreEarned", totalScore);
		PlayerPrefs.Save();
		
		int totalPassengers = PlayerPrefs.GetInt("totalPassengersLoaded", 0);
		totalPassengers += passengersLoaded;
		PlayerPrefs.SetInt("totalPassengersLoaded", totalPassengers);
		PlayerPrefs.Save();
		
		int totalBusStops = PlayerPrefs.GetInt("totalBusStopsCompleted", 0);
		totalBusStops += busStopsCompleted;		
		PlayerPrefs.SetInt("totalBusStopsCompleted", totalBusStops);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Writes back only the totals loaded at Start, so nothing earned in this session is kept.
	/// </summary>
	public void saveOldStats()
	{
		PlayerPrefs.SetInt("money", savedMoney);
		PlayerPrefs.Save();
		
		PlayerPrefs.SetInt("xp", savedXP);
		PlayerPrefs.Save();
	}
	
	public void loadLevelSelect()
	{
		SuccessWindow.ins.showLoading();
		Application.LoadLevel("LevelSelect");
	}
	
	public void restartLevel()
	{
		SuccessWindow.ins.showLoading();
		Application.LoadLevel(Application.loadedLevel);
	}
	
	/// <summary>
	/// Past the last level it returns without loading anything. A random mission stores level 0,
	/// and the current scene is reloaded.
	/// </summary>
	public void nextLevelSameMap()
	{
		currentLevel++;
		
		if (currentLevel > LevelManager.ins.levelCount)
		{
			currentLevel = LevelManager.ins.levelCount;
			return;
		}
		
		if (randomMission)
		{
			currentLevel = 0;
		}
		
		PlayerPrefs.SetInt("currentLevel", currentLevel);
		PlayerPrefs.Save();
		
		SuccessWindow.ins.showLoading();
		Application.LoadLevel(Application.loadedLevel);
	}
	
	/// <summary>
	/// Levels map to scene index level + 2. A random mission stores level 0 and so loads scene 2.
	/// </summary>
	public void nextLevel()
	{
		currentLevel++;
		
		if (currentLevel > LevelManager.ins.levelCount)//total level count
		{
			currentLevel = LevelManager.ins.levelCount;
			return;
		}
		
		if (randomMission)
		{
			currentLevel = 0;
		}
		
		PlayerPrefs.SetInt("currentLevel", currentLevel);
		PlayerPrefs.Save();
		
		SuccessWindow.ins.showLoading();
		Application.LoadLevel(currentLevel + 2);//scene begins from level 2, after end finish screen
	}
	
	/// <summary>
	/// Only values above the level count are rejected. The level is saved before its scene, level +
	/// 2, is loaded.
	/// </summary>
	public void loadLevel(int ilevel)
	{
		if (ilevel > LevelManager.ins.levelCount)//total level count
		{
			return;
		}
		
		currentLevel = ilevel;//scene begins from level 2, after end finish screen
		
		PlayerPrefs.SetInt("currentLevel", currentLevel);
		PlayerPrefs.Save();
		
		Application.LoadLevel(currentLevel + 2);
	}
	
	/// <summary>
	/// The level number comes from the scene name with "Level" removed, for example "Level7" gives
	/// 7. int.Parse throws on any other name.
	/// </summary>
	public void loadLevel(string slevel)
	{
		Application.LoadLevel(slevel);
		
		currentLevel = int.Parse(slevel.Replace("Level", ""));//scene LevelN plays level N
		
		PlayerPrefs.SetInt("currentLevel", currentLevel);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Shows only while the flag is still 0. It pauses without the pause window so the bonus window
	/// stays on top.
	/// </summary>
	void showOneTimeBonus()
	{
		int bonus = PlayerPrefs.GetInt("oneTimeBonus", 0);
		
		if (bonus != 0)
			return;
		
		BonusWindow.ins.show(true, "The company sent you a gift. Tap below to get your one-time welcome bonus!");
		pauseGame(false);
	}
	
	/// <summary>
	/// Sets forward speed, keeps the current sideways speed and clears vertical speed.
	/// </summary>
	void setBusVelocity(float vel)
	{
		bus.rigidbody.velocity = new Vector3(bus.rigidbody.velocity.x, 0f, vel);
	}
	
	/// <summary>
	/// Runs at most every 0.1 seconds. Each sample counts half of the z advance as distance, earns
	/// 0.01 money and 0.015 score per unit, and earns an extra 0.03 and 0.02 above z speed 80. For
	/// example, at z speed 20 one sample adds about 1 unit, so $1 comes after about 100 samples (10
	/// s). Each counter resets to 0 when it pays out, so any remainder over 1 is dropped.
	/// </summary>
	void updateTravelDistance()
	{
		if (travelDistanceUpdateTime > Time.time)
			return;
		
		float dist = bus.transform.position.z - prevPosZ;
		
		dist *= 0.5f;
		
        travelDistance += dist;
		
		distanceMoney += dist * 0.01f;
		
		scoreF += dist * 0.015f;
		
		// This tests raw z velocity, not getSpeed, which is 1.5 times higher.
		if (bus.rigidbody.velocity.z > 80)//speed > 80
		{
			SpeedBonusText.ins.show(true);
			
			distanceMoney += dist * 0.03f;
			
			scoreF += dist * 0.02f;
		}
		else
		{
			SpeedBonusText.ins.show(false);
		}
		
		if (distanceMoney >= 1)
		{
			addMoney(1);
			
			distanceMoney = 0;
		}

		if (scoreF >= 1)
		{
			addScore(1);
			
			scoreF = 0;
		}
		
        prevPosZ = bus.transform.position.z;
		
        DistanceText.ins.updateDistance(getDistanceStringKM());
		ScoreText.ins.updateScore(score);
		
		travelDistanceUpdateTime = Time.time + 0.1f;//update every 0.1 second
	}
	
	/// <summary>
	/// The Started state is handled by onGameStarted on the next Update, which switches to Running,
	/// so it runs once.
	/// </summary>
	public void startGame()
	{
		StartupWindow.ins.show(false);
		setState(State.Started);
	}
	
	/// <summary>
	/// The extra second is there because the first running frame drops the timer straight away: a
	/// level time of 120 becomes 121 and then shows 120.
	/// </summary>
	void onGameStarted()
	{
		setState(State.Running);
		
		failScreenTime = 0f;

		timer = LevelManager.ins.getLevelTime(currentLevel);
		timer++;
		
		distanceMoney = 0;
		travelDistance = 0;
		travelDistanceUpdateTime = 0;
		
		score = 0;
		scoreF = 0;
		
		moveHorizontal = 0;
		
		money = 0;
		MoneyText.ins.updateMoney(money);
		
		DistanceText.ins.updateDistance("0.00");
		prevPosZ = bus.transform.position.z;
		
		setBusVelocity(cruiseSpeed);
		
		showBanner();
		
		showOneTimeBonus();
	}
	
	/// <summary>
	/// The timer stops at 0 and never goes below it. Any drop of z speed below cruiseSpeed releases
	/// the brake and restores cruise speed, so while running the bus never falls below 20 forward.
	/// Tilting past |x| of about 0.167 (0.3/1.8) sets the signal lock, and returning within ±0.05
	/// cancels the signals.
	/// </summary>
	void onGameRunning()
	{
		timePlayed += Time.deltaTime;
		
		if (timerUpdateTime <= Time.time)
		{
			timer = Mathf.Max(timer - 1f, 0f);
			timerUpdateTime = Time.time + 1f;
		}
		
		if (getSpeed() > 5f)
		{
			if (gas.audio.isPlaying == false)
			{
				gas.audio.Play();
			}
		}
		else if (gas.audio.isPlaying == true)
		{
			gas.audio.Stop();
		}
		
		if (bus.rigidbody.velocity.z < cruiseSpeed)
		{
			if (bBrake)
			{
				bus.SendMessage("stopBrake");
				bBrake = false;
			}
			
			setBusVelocity(cruiseSpeed);
		}
		
		if (steeringControl == 0)
		{
			if (Input.acceleration.x * 1.8f > 0.3f || Input.acceleration.x * 1.8f < -0.3f)
			{
				bSignalLock = true;
			}
			else
			{
				if (Input.acceleration.x < 0.05f)
				{
					if (Input.acceleration.x > -0.05f)
					{
						if (bSignalLock == true)
						{	
							stopLeftSignal();
							stopRightSignal();
							bSignalLock = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs only in Running, so distance, money and score accrue only then. In tilt mode, sideways
	/// velocity is tilt times speed times 45 times deltaTime. For example, tilt 0.2 at speed 30
	/// with a 0.02 step gives 5.4. The bus yaws by tilt*13 degrees.
	/// </summary>
	void FixedUpdate()
	{
		if (state != State.Running)
			return;
		
		if (steeringControl == 0)
		{
			if (Input.acceleration.x > 0.01f || Input.acceleration.x < -0.01f)
			{
				if (bus.position.x > -11f && bus.position.x < 31f)
				{
					bus.rigidbody.velocity = new Vector3(Input.acceleration.x * (getSpeed() * 45f) * Time.deltaTime, 0f, bus.rigidbody.velocity.z);
					
					if (Input.acceleration.x > 0.01f || Input.acceleration.x < -0.01f)
					{
						bus.eulerAngles = new Vector3(0, 360f + Input.acceleration.x * 13f, 0);
					}
				}
				else if (Input.acceleration.x > 0.01f && bus.position.x >= 31f)
				{
					bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
					
					bus.eulerAngles = new Vector3(0, 0, 0);
				}
				else if (Input.acceleration.x < -0.01f && bus.position.x <= -11f)
				{
					bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
					
					bus.eulerAngles = new Vector3(0, 0, 0);
				}
				else
				{
					bus.rigidbody.velocity = new Vector3(Input.acceleration.x * (getSpeed() * 45f) * Time.deltaTime, 0f, bus.rigidbody.velocity.z);
					bus.eulerAngles = new Vector3(0, 360f + Input.acceleration.x * 13f, 0);
				}	
			}
		}

		// Inside the ±0.01 dead zone the bus is straightened and sideways motion stops.
		if (steeringControl == 0)
		{
			if (Input.acceleration.x < 0.01f)
			{
				if (Input.acceleration.x > -0.01f)
				{
					bus.eulerAngles = new Vector3(0, 0, 0);
					
					bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
				}
			}
		}
		
		// For the wheel, only the sign of steer decides the sideways speed; its size does not.
		if (steeringControl == 2)
		{
			if (steer >= 0.01f || steer <= -0.01f)
			{
				if (steer < -0.01f)
				{
					moveHorizontal = -2f * Time.deltaTime;
					if (moveHorizontal < -0.05f)
					{
						moveHorizontal = -0.05f;
					}
				}
				else if (steer > 0.01f)
				{
					moveHorizontal = 2f * Time.deltaTime;
					if (moveHorizontal > 0.05f)
					{
						moveHorizontal = 0.05f;
					}
				}
				
				if (bus.position.x > -11f && bus.position.x < 31f)
				{
					bus.rigidbody.velocity = new Vector3(moveHorizontal * (getSpeed() * 2), 0f, bus.rigidbody.velocity.z);
				}
				else if (steer >= 0.01f && bus.position.x >= 31f)
				{
					bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
					
					bus.eulerAngles = new Vector3(0, 0, 0);
				}
				else if (steer <= -0.01f && bus.position.x <= -11f)
				{
					bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
					
					bus.eulerAngles = new Vector3(0, 0, 0);
				}
				else
				{
					bus.rigidbody.velocity = new Vector3(moveHorizontal * (getSpeed() * 2), 0f, bus.rigidbody.velocity.z);
				}	
			}
		}
		
		// A centred wheel (within ±0.01) straightens the bus and stops sideways motion.
		if (steeringControl == 2)
		{
			if (steer > -0.01f && steer < 0.01f)
			{
				moveHorizontal = 0;
				bus.rigidbody.velocity = new Vector3(0f, 0f, bus.rigidbody.velocity.z);
				bus.eulerAngles = new Vector3(0, 0, 0);
			}
		}

		updateTravelDistance();
	}

	/// <summary>
	/// Only a running session is paused with the pause window when the app goes to the background.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus && state == State.Running)
		{
			pauseGame(true);
		}
	}

	/// <summary>
	/// Runs every frame while in Success. The ad guard and timeSaved keep the ad count and the
	/// play-time save to once per session.
	/// </summary>
	void onGameSuccess()
	{
		showInterstitial();
		
		setState(State.Success);
		
		startBrake();
		
		showSuccessWindow(true);
		
		if (timeSaved == false)
		{
			PlayerPrefs.SetFloat("timePlayed", timePlayed);
			PlayerPrefs.Save();
			
			timeSaved = true;
		}
	}
	
	/// <summary>
	/// Counts frame time and shows nothing until a full second has passed after the failure.
	/// </summary>
	void onGameFailed()
	{		
		failScreenTime += Time.deltaTime;
		if (failScreenTime < 1f)
			return;
		
		showInterstitial();
		
		setState(State.Failed);
		
		startBrake();
		
		showFailWindow(true);
		
		if (timeSaved == false)
		{
			PlayerPrefs.SetFloat("timePlayed", timePlayed);
			PlayerPrefs.Save();
			
			timeSaved = true;
		}
	}
	
	/// <summary>
	/// Advances and wraps the same stored counter as showInterstitial, but shows no ad.
	/// </summary>
	public void showFullScreenAds()
	{
		if (fullScreenAdsShown)
			return;
		
		int fullScreenAds = PlayerPrefs.GetInt("fullScreenAds", 0);
		fullScreenAds++;

		if (fullScreenAds >= 3)
		{
			fullScreenAds = 0;
		}

		PlayerPrefs.SetInt("fullScreenAds", fullScreenAds);
		PlayerPrefs.Save();
		
		fullScreenAdsShown = true;
	}
	
	void showSuccessWindow(bool bshow)
	{
		SuccessWindow.ins.showSuccess(bshow);
	}

	void showFailWindow(bool bshow)
	{
		SuccessWindow.ins.showFailWithScore(bshow, score);
	}
	
	/// <summary>
	/// The pointer floats 5 units ahead of the bus and 7 up, or 20 ahead and 1 up for the driver
	/// camera. Further than 20 units from the stop, it aims at a point to the left of the stop by
	/// 0.55 of the distance, with the distance capped at 50, so the offset is at most 27.5 units.
	/// Its pitch stays at -5 degrees.
	/// </summary>
	void pointToBusStop(int index)
	{	
		if (freeDriving)
		{
			return;
		}
		
		if (busStopPointerTime > Time.time)
			return;
		
		if (state != State.Running)
			return;
		
		if (currentBusStop == null)
			return;
		
		float z = 5;
		
		Vector3 yOffset = new Vector3(0f, 7f, 0f);
		if (cam.name.Equals("DriverFrontPos"))
		{
			z = 20;
			yOffset.y = 1f;
		}
		
		Vector3 vDir = bus.transform.forward * z;
		
		busStopPointer.position = bus.transform.position + vDir + yOffset;
		
		Quaternion q = Quaternion.LookRotation(currentBusStop.position - busStopPointer.position);
		
		//fix overshoot at high speeds
		float distance = (currentBusStop.position - busStopPointer.position).magnitude;
		if (distance > 50f)
			distance = 50f;
		
		if (distance > 20f)
		{
			Vector3 offsetPos = currentBusStop.position + currentBusStop.right * distance * (-0.55f);
			q = Quaternion.LookRotation(offsetPos - busStopPointer.position);
		}
		
		busStopPointer.rotation = Quaternion.Slerp(busStopPointer.rotation, q, Time.deltaTime * 2f);
		
		busStopPointer.eulerAngles = new Vector3(-5f, busStopPointer.eulerAngles.y, 0);
		
		busStopPointerTime = Time.time + 0.005f;
	}
	
	public Transform getCurrentBusStop()
	{
		return currentBusStop;
	}
	
	/// <summary>
	/// When LevelManager has no stop left, the session succeeds.
	/// </summary>
	void getNextBusStop()
	{
		currentBusStop = LevelManager.ins.getNextBusStop(currentLevel);
		bLastBusStop = LevelManager.ins.isLastBusStop(currentLevel);
		
		if (currentBusStop == null)
		{
			setState(State.Success);
		}
	}
	
	/// <summary>
	/// Blinks every 0.35 seconds, switching the button alpha between 1 and 0.66 together with both
	/// right lamps. The loop ends at the next tick after bSignalRight is cleared.
	/// </summary>
	IEnumerator signalRight()
	{
		if (bTurnSignal == true)
		{
			yield break;
		}
		
		while (bSignalRight == true)
		{
			ColorBlock cb = rightSignalButton.colors;
			
			if (cb.normalColor.a < 1)
			{
				cb.normalColor = new Color(1,1,1,1);
				rightSignalButton.colors = cb;
				
				toggleRenderer(signalLampR, true);
				toggleRenderer(signalLampR2, true);
			}
			else
			{
				cb.normalColor = new Color(1,1,1, 0.66f);
				rightSignalButton.colors = cb;
				
				toggleRenderer(signalLampR, false);
				toggleRenderer(signalLampR2, false);
			}
			
			bTurnSignal = true;
			
			yield return new WaitForSeconds(0.35f);
		}
		
		bSignalRight = false;
	}
	
	/// <summary>
	/// Pressing again switches the signal off. stopLeftSignal clears bTurnSignal before the new
	/// loop starts, otherwise signalRight would exit at once.
	/// </summary>
	public void startRightSignal()
	{
		if (bSignalRight == true)
		{
			stopRightSignal();
			return;
		}
		
		bSignalRight = true;
		bSignalLeft = false;
		
		stopLeftSignal();
		
		StartCoroutine(signalRight());

		audio.clip = turnSignal;
		audio.Play();
	}
	
	/// <summary>
	/// Clears the flags so the running loop ends at its next tick, switches the lamps off, dims the
	/// button and stops the sound.
	/// </summary>
	public void stopRightSignal()
	{
		StopCoroutine(signalRight());
		
		bSignalRight = false;
		bTurnSignal = false;
		
		toggleRenderer(signalLampR, false);
		toggleRenderer(signalLampR2, false);
		
		ColorBlock cb = rightSignalButton.colors;
		cb.normalColor = new Color(1,1,1,0.66f);
		rightSignalButton.colors = cb;
		
		audio.Stop();
	}
	
	/// <summary>
	/// Mirror of signalRight for the left button and the left lamps.
	/// </summary>
	IEnumerator signalLeft()
	{
		if (bTurnSignal == true)
		{
			yield break;
		}
		
		while (bSignalLeft == true)
		{
			ColorBlock cb = leftSignalButton.colors;
			
			if (cb.normalColor.a < 1)
			{					
				cb.normalColor = new Color(1,1,1,1);
				leftSignalButton.colors = cb;
				
				toggleRenderer(signalLampL, true);
				toggleRenderer(signalLampL2, true);
			}
			else
			{					
				cb.normalColor = new Color(1,1,1, 0.66f);
				leftSignalButton.colors = cb;
				
				toggleRenderer(signalLampL, false);
				toggleRenderer(signalLampL2, false);
			}
			
			bTurnSignal = true;				
			yield return new WaitForSeconds(0.35f);
		}
		
		bSignalLeft = false;
	}
	
	
	/// <summary>
	/// Mirror of startRightSignal: stopRightSignal clears bTurnSignal so the left loop can start.
	/// </summary>
	public void startLeftSignal()
	{
		if (bSignalLeft == true)
		{
			stopLeftSignal();
			return;
		}
		
		bSignalLeft = true;
		bSignalRight = false;
		stopRightSignal();
		
		StartCoroutine(signalLeft());
		
		audio.clip = turnSignal;
		audio.Play();
	}
	
	public void stopLeftSignal()
	{
		StopCoroutine(signalLeft());
		
		bSignalLeft = false;
		bTurnSignal = false;
		
		toggleRenderer(signalLampL, false);
		toggleRenderer(signalLampL2, false);
		
		ColorBlock cb = leftSignalButton.colors;
		cb.normalColor = new Color(1,1,1,0.66f);
		leftSignalButton.colors = cb;
		
		audio.Stop();
	}
	
	IEnumerator alertDoor()
	{
		yield break;
	}

	/// <summary>
	/// Callback when loading at a stop finishes. It resets all parking state, releases the brake,
	/// gives 100 XP, fetches the next stop and lets physics move the bus again.
	/// </summary>
	public void OnPassengersLoaded()
	{
		StopCoroutine(currentBusStopManager.loadSinglePassenger());
		StopCoroutine(currentBusStopManager.unloadRandomPassenger(0));

		loadingPassengers = false;
		canLoadPassenger = false;
		parkingSpots = 0;
		bParkingSpot1 = false;
		bParkingSpot2 = false;
		
		stopBrake();
		
		LoadingText.ins.showLoading(false);
		
		addXP(100);
		WarningTextManager.ins.printFeedback("+100 XP", true, 3f);
		StartCoroutine(alertDoor());

		getNextBusStop();
		bus.rigidbody.isKinematic = false;
		busStopsCompleted++;
	}
	
	/// <summary>
	/// Each passenger pays $1. passengersLoaded counts over the whole session, so only the first
	/// five are seated in the bus and later ones are destroyed.
	/// </summary>
	public void OnSinglePassengerLoaded(Transform passenger)
	{
		addMoney(1);
		
		WarningTextManager.ins.printFeedback("$ +1", true, 1.5f);
		
		passengersLoaded++;
		
		if (passengersLoaded <= 5)
		{
			sitPassenger(passenger);
		}
		else
		{
			Destroy(passenger.gameObject);
		}
	}

	public void OnPassengersUnLoaded()
	{
		StopCoroutine(currentBusStopManager.unLoadSinglePassenger(0));
		
		loadingPassengers = false;
		canLoadPassenger = false;
		parkingSpots = 0;
		bParkingSpot1 = false;
		bParkingSpot2 = false;
		
		stopBrake();
		
		LoadingText.ins.showUnloading(false);
		
		addXP(50);
		WarningTextManager.ins.printFeedback("+50 XP", true, 3f);
		getNextBusStop();
		bus.rigidbody.isKinematic = false;
		busStopsCompleted++;
	}
	
	/// <summary>
	/// sitPassenger names each seated passenger "passenger", so each call removes one of them, the
	/// first one found under Com.
	/// </summary>
	public void OnSinglePassengerUnLoaded()
	{
		Transform passenger = bus.FindChild("Com").FindChild("passenger");
		if (passenger != null)
		{
			Destroy(passenger.gameObject);
		}
	}
	
	/// <summary>
	/// Needs the bus parked in both spots at low speed. A repeated call only re-applies the brake.
	/// The bus is frozen by making it kinematic. A normal stop loads passengers and, from stop
	/// index 2 on, unloads 1 to 5 (Random.Range on ints leaves out its upper bound). The last stop
	/// unloads 7 to 10.
	/// </summary>
	public void startLoadingPassengers()
	{
		if (canLoadPassenger == false)
			return;
		
		if (loadingPassengers == true)
		{
			startBrake();
			return;
		}
		
		bus.rigidbody.isKinematic = true;
		
		if (bLastBusStop == false)
		{
			StartCoroutine(currentBusStopManager.loadSinglePassenger());
			
			if (LevelManager.ins.getCurrentBusStopIndex() > 1)
			{
				StartCoroutine(currentBusStopManager.unloadRandomPassenger(Random.Range(1, 6)));
			}
			
			loadingPassengers = true;
			
			LoadingText.ins.showLoading(true);
		}
		else
		{
			StartCoroutine(currentBusStopManager.unLoadSinglePassenger(Random.Range(7, 11)));
			loadingPassengers = true;
			
			LoadingText.ins.showUnloading(true);
		}
		
		BusStopsText.ins.updateBusStops(LevelManager.ins.getCurrentBusStopIndex(), LevelManager.ins.getBusStopCount(currentLevel));
	}
	
	/// <summary>
	/// Places the passenger at a random point within ±2 sideways and -8..5 lengthwise of Com, at
	/// height 1.4, and parents it so it moves with the bus.
	/// </summary>
	void sitPassenger(Transform passenger)
	{
		Transform com = bus.FindChild("Com");
		
		Vector3 offsetR = com.right * Random.Range(-2f, 2f);
		Vector3 offsetF = com.forward * Random.Range(-8f, 5f);
		
		passenger.position = com.position + offsetR + offsetF;
		passenger.position = new Vector3(passenger.position.x, 1.4f, passenger.position.z);
		passenger.name = "passenger";
		
		passenger.rotation = com.rotation;	
		passenger.parent = com;
	}
	
	/// <summary>
	/// Called while the bus stays in a parking trigger. Both flags set means both spots are
	/// covered, and at speed 15 or less the bus is held and loading is allowed.
	/// </summary>
	public void busStopStay(BusStopManager busStopManager, Transform spot)
	{
		if (canLoadPassenger == true)
		{
			startBrake();
			brakeTime = 0;
			return;
		}
		
		currentBusStopManager = busStopManager;
		
		parkingSpots = 1;
		
		if (spot.name.Equals("ParkingSpot1"))
		{
			bParkingSpot1 = true;
		}
		else if (spot.name.Equals("ParkingSpot2"))
		{
			bParkingSpot2 = true;
		}
		
		if (bParkingSpot1 == true && bParkingSpot2 == true)
		{
			parkingSpots = 2;
		}

		if (parkingSpots == 2)
		{
			if (getSpeed() <= 15)
			{
				startBrake();
				
				brakeTime = 0;
				
				canLoadPassenger = true;
				WarningTextManager.ins.printMessage("Open the doors");
			}
		}
	}
	
	/// <summary>
	/// Unlike busStopStay, this does not set parkingSpots to 1, so the count reaches 2 only once
	/// both spots are entered.
	/// </summary>
	public void busStopEnter(BusStopManager busStopManager, Transform spot)
	{
		if (canLoadPassenger == true)
		{
			startBrake();
			brakeTime = 0;
			return;
		}
		
		currentBusStopManager = busStopManager;
		
		if (spot.name.Equals("ParkingSpot1"))
		{
			bParkingSpot1 = true;
		}
		else if (spot.name.Equals("ParkingSpot2"))
		{
			bParkingSpot2 = true;
		}
		
		if (bParkingSpot1 == true && bParkingSpot2 == true)
		{
			parkingSpots = 2;
		}
		
		if (getSpeed() > 15)
		{
			WarningTextManager.ins.printMessage("Slow Down!");
		}
	}

	/// <summary>
	/// The count is clamped at 0. Dropping below both spots cancels loading, so leaving mid-load
	/// stops it.
	/// </summary>
	public void busStopExit(Transform spot)
	{
		parkingSpots--;
		if (spot.name.Equals("ParkingSpot1"))
		{
			bParkingSpot1 = false;
		}
		else if (spot.name.Equals("ParkingSpot2"))
		{
			bParkingSpot2 = false;
		}
		
		if (parkingSpots < 0)
		{
			parkingSpots = 0;
		}
		
		if (parkingSpots < 2)
		{
			canLoadPassenger = false;
			loadingPassengers = false;
		}
	}
	
	public int getGear()
	{
		return gear;
	}
	
	/// <summary>
	/// Doors are locked while loading is in progress.
	/// </summary>
	public void toggleDoors()
	{
		if (loadingPassengers == true)
		{
			WarningTextManager.ins.printMessage("You can't operate doors\n while loading passengers.");
			return;
		}
		
		if (doorOpened == true)
		{
			closeDoors();
		}
		else
		{
			openDoors();
		}
	}
	
	public void openDoors()
	{
		if (doorOpened == true)
			return;
		
		doorOpened = true;
		busDoors.GetComponent<BusDoors>().openCloseDoors(true);
		
		doorAlerting = false;
	}
	
	public void closeDoors()
	{
		doorOpened = false;
		busDoors.GetComponent<BusDoors>().openCloseDoors(false);
		
		doorAlerting = false;
	}
	
	public void gearForward()
	{
		if (gear == 1)
		{
			return;
		}
		
		gear = 1;
		
		toggleRenderer(reverseLampL, false);
		toggleRenderer(reverseLampR, false);
		
		bus.SendMessage("setGear", gear);
	}

	/// <summary>
	/// Reverse can be selected only while running, and it lights the reverse lamps.
	/// </summary>
	public void gearBackward()
	{
		if (gear == -1)
			return;
		
		if (state != State.Running)
			return;
		
		gear = -1;
		
		toggleRenderer(reverseLampL, true);
		toggleRenderer(reverseLampR, true);
		
		bus.SendMessage("setGear", gear);
	}
	
	public void redLightViolation()
	{
		if (freeDriving)
		{
			return;
		}
		
		WarningTextManager.ins.printMessage("Red Light Violation!\n -100 XP, -$30");
		 
		addXP(-100);
		trafficViolationXP += 100;
		
		addMoney(-30);
		trafficViolationMoney += 30;
	}
	
	/// <summary>
	/// The limit is compared with getSpeed. Repeated penalties are spaced at least 3 seconds apart.
	/// </summary>
	public void checkSpeedViolation(int maxSpeed)
	{
		if (getSpeed() <= maxSpeed || speedLimitTime > Time.time)
		{
			return;
		}
		
		trafficSignViloation("Speed Limit Violation!");
		speedLimitTime = Time.time + 3f;
	}
	
	public void trafficSignViloation(string msg)
	{
		if (freeDriving)
		{
			return;
		}
		
		WarningTextManager.ins.printMessage(msg + "\n -50 XP, -$10");
		
		addXP(-50);
		trafficViolationXP += 50;
		
		addMoney(-10);
		trafficViolationMoney += 10;
	}
	
	/// <summary>
	/// Takes the velocity part along the bus's forward axis and scales it by 1.5, always positive.
	/// For example, straight driving at z 20 gives 30.
	/// </summary>
	public float getSpeed()
	{
		float speedForward = Vector3.Dot(bus.rigidbody.velocity, bus.transform.forward);
		
		float vel = speedForward * 1.5f;
		
		if (vel < 0)
		{
			vel *= -1f;
		}
		
		return vel;
	}

	void toggleRenderer(Transform t, bool toggle)
	{
		if (t == null)
			return;
		
		t.GetComponent<MeshRenderer>().enabled = toggle;
	}
	
	/// <summary>
	/// Logs if the start point or the bus is missing but carries on. The prefab has to be a
	/// Transform with "body_main/Doors" and the "Blinkers" lamp children, and all lamps start off.
	/// </summary>
	void initBus()
	{
		if (startPoint == null)
		{
			Debug.Log("StartPoint is null!");
		}
		
		bus = Instantiate(buses[selectedBus], startPoint.transform.position, startPoint.transform.rotation) as Transform;

		if (bus == null)
		{
			Debug.Log("Bus couldn't found! : null");
		}
		
		busDoors = bus.FindChild("body_main").FindChild("Doors");
		
		brakeLampL = bus.FindChild("Blinkers").FindChild("BrakeLampL");
		brakeLampR = bus.FindChild("Blinkers").FindChild("BrakeLampR");
		signalLampL = bus.FindChild("Blinkers").FindChild("SignalLampL");
		signalLampR = bus.FindChild("Blinkers").FindChild("SignalLampR");
		
		brakeLampL2 = bus.FindChild("Blinkers").FindChild("BrakeLampL2");
		brakeLampR2 = bus.FindChild("Blinkers").FindChild("BrakeLampR2");
		signalLampL2 = bus.FindChild("Blinkers").FindChild("SignalLampL2");
		signalLampR2 = bus.FindChild("Blinkers").FindChild("SignalLampR2");
		
		reverseLampL = bus.FindChild("Blinkers").FindChild("ReverseLampL");
		reverseLampR = bus.FindChild("Blinkers").FindChild("ReverseLampR");
		
		toggleRenderer(brakeLampL, false);
		toggleRenderer(brakeLampR, false);
		toggleRenderer(signalLampL, false);
		toggleRenderer(signalLampR, false);
		
		toggleRenderer(brakeLampL2, false);
		toggleRenderer(brakeLampR2, false);
		toggleRenderer(signalLampL2, false);
		toggleRenderer(signalLampR2, false);
		
		toggleRenderer(reverseLampL, false);
		toggleRenderer(reverseLampR, false);
	}

	// Update is called once per frame
	void Update () 
	{
		// Holding Escape leaves for the level select scene from any state.
		if (Input.GetKey(KeyCode.Escape)) 
		{
			Application.LoadLevel("LevelSelect");
		}

		startLookLeft();
		startLookRight();
		
		// Held buttons or wheel re-apply steering every frame, before the bus stop pointer and the
		// state handler run.
		if (bSteerLeft)
		{
			steerLeft();
		}
		else if (bSteerRight)
		{
			steerRight();
		}
		
		if (bSteerLeftWheel)
		{
			steerLeftWheel(steer);
		}
		else if (bSteerRightWheel)
		{
			steerRightWheel(steer);
		}
		
		pointToBusStop(currentBusStopIndex);
		
		if (state == State.Started)
		{
			onGameStarted();
		}
		else if (state == State.Running)
		{
			onGameRunning();
		}
		else if (state == State.Success)
		{
			onGameSuccess();
		}
		else if (state == State.Failed)
		{
			onGameFailed();
		}
	}
	
	public void nextCamera()
	{
		bus.SendMessage("Next");
	}
	
	/// <summary>
	/// Ignored while loading passengers or when not running. Any brake is released first.
	/// </summary>
	public void startAccel()
	{		
		if (bus == null)
		{
			initBus();
		}
		
		if (loadingPassengers == true)
			return;
		
		if (state != State.Running)
			return;
		
		if (bBrake)
		{
			stopBrake();
		}
		
		bus.SendMessage("startAccel");

		bAccel = true;
	}
	
	public void stopAccel()
	{		
		if (bus == null)
		{
			initBus();
		}
		
		bus.SendMessage("stopAccel");
		
		bAccel = false;
	}
	
	bool bAccel = false;
	bool bBrake = false;
	
	/// <summary>
	/// The lamps always light up, but the bus is told to brake only above cruise speed. Otherwise
	/// bBrake stays false, so a later call does all of this again. The brake sound plays only when
	/// the bus is moving.
	/// </summary>
	public void startBrake()
	{
		if (bBrake == true)
			return;
		
		if (bus == null)
		{
			initBus();
		}
		
		if (bAccel == true)
		{
			stopAccel();
		}

		if (brake.audio.isPlaying == false && getSpeed() > 0.1f)
		{
			brake.audio.Play();
		}
		
		toggleRenderer(brakeLampL, true);
		toggleRenderer(brakeLampR, true);
		toggleRenderer(brakeLampL2, true);
		toggleRenderer(brakeLampR2, true);
		
		if (bus.rigidbody.velocity.z > cruiseSpeed)
		{
			bus.SendMessage("startBrake");
			
			bBrake = true;
		}
		else
		{
			bus.SendMessage("stopBrake");
		}
	}

	/// <summary>
	/// Always sends stopBrake and switches the lamps off, even if no brake was on.
	/// </summary>
	public void stopBrake()
	{
		if (bus == null)
		{
			initBus();
		}
		
		bus.SendMessage("stopBrake");
		
		toggleRenderer(brakeLampL, false);
		toggleRenderer(brakeLampR, false);
		toggleRenderer(brakeLampL2, false);
		toggleRenderer(brakeLampR2, false);
		
		bBrake = false;
	}
	
	public void rateGame()
	{
		Application.OpenURL("market://details?id=com.example.busracer");
	}
	
	public void facebookLike()
	{
		Application.OpenURL("fb://profile/000000000000000");
	}
}
