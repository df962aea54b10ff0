/*
 * Runs the minimap, hidden until toggleMiniMap shows it. While the map is shown and the game is
 * running, updateMap runs at most once per second. It turns the map image to the bus's heading,
 * places the bus marker above the bus and the stop marker above the current stop, and alternates
 * the stop marker between 1.2 times and normal size.
 */
using UnityEngine;

public class MiniMapManager : MonoBehaviour
{
    public UnityEngine.UI.RawImage miniMapImage;

    private float updateTime;
    private Transform bus;
    private Transform miniMapBus;
    private Transform miniMapBusStop;
    /// <summary>
    /// Original marker scales, kept so the blinking can return to them.
    /// </summary>
    private Vector3 miniBusStopScale;
    private Vector3 miniBusScale;
    /// <summary>
    /// Each of these toggles between 0 and 1; 0 means the next update draws the marker enlarged.
    /// </summary>
    private int scaleDirBus;
    private int scaleDirBusStop;

    private bool miniMapEnabled;

    public static MiniMapManager ins = null;

    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        updateTime = 0;
        scaleDirBus = 0;
        scaleDirBusStop = 1;
        initMiniMap();
        initBus();
        initMiniMapBus();
        initMiniMapBusStop();
    }

    private void initMiniMap()
    {
        // Always starts hidden, whatever was last saved.
        miniMapEnabled = false;
        miniMapImage.gameObject.SetActive(miniMapEnabled);
    }

    private void initBus()
    {
        bus = GameManager.ins.getBus();
    }

    private void initMiniMapBus()
    {
        miniMapBus = GameObject.Find("MiniMapPlayerBus").transform;
        miniBusScale = miniMapBus.localScale;
    }

    private void initMiniMapBusStop()
    {
        miniMapBusStop = GameObject.Find("MiniMapBusStop").transform;
        miniBusStopScale = miniMapBusStop.localScale;
    }

    private void flushBusStop()
    {
        if (GameManager.ins.state != GameManager.State.Running) {
            return;
        }
        // In free driving, the stop marker is hidden and does not blink.
        if (GameManager.ins.freeDriving) {
            if (miniMapBusStop.gameObject.activeSelf) {
                miniMapBusStop.gameObject.SetActive(false);
            }
            return;
        }
        if (scaleDirBusStop == 0) {
            miniMapBusStop.localScale = miniBusStopScale * 1.2f;
        } else {
            miniMapBusStop.localScale = miniBusStopScale;
        }
        scaleDirBusStop++;
        if (scaleDirBusStop > 1) {
            scaleDirBusStop = 0;
        }
    }

    private void flushBus()
    {
        if (GameManager.ins.state != GameManager.State.Running) {
            return;
        }

        if (scaleDirBus == 0) {
            miniMapBus.localScale = miniBusScale * 1.2f;
        } else {
            miniMapBus.localScale = miniBusScale;
        }
        scaleDirBus++;
        if (scaleDirBus > 1) {
            scaleDirBus = 0;
        }
    }

    private void updateMap()
    {
        if (!miniMapEnabled) {
            return;
        }
        if (updateTime > Time.time) {
            return;
        }
        if (GameManager.ins.state != GameManager.State.Running) {
            return;
        }
        if (bus == null) {
            initBus();
        }
        if (miniMapBus == null) {
            initMiniMapBus();
        }
        if (miniMapBusStop == null) {
            initMiniMapBusStop();
        }

        //##### MINI MAP ROTATION
        miniMapImage.rectTransform.eulerAngles = new Vector3(miniMapImage.rectTransform.eulerAngles.x, miniMapImage.rectTransform.eulerAngles.y, bus.eulerAngles.y);

        //##### MINI BUS + BUS STOP POS
        Transform currentBusStop = GameManager.ins.getCurrentBusStop();
        flushBusStop();
        // The markers are set at fixed heights, 825 for the bus and 820 for the stop.
        miniMapBus.position = new Vector3(bus.position.x, 825, bus.position.z);

        if (currentBusStop != null)
        {
            miniMapBusStop.position = new Vector3(currentBusStop.position.x, 820, currentBusStop.position.z);
            // The stop marker is drawn 40 units behind the stop, against its forward direction.
            miniMapBusStop.position += currentBusStop.transform.forward * -40;
        }

        updateTime = Time.time + 1;
    }

    public void toggleMiniMap()
    {
        miniMapEnabled = !miniMapEnabled;
        miniMapImage.gameObject.SetActive(miniMapEnabled);
        // Stored as the string form of the bool, "True" or "False".
        PlayerPrefs.SetString("showMiniMap", miniMapEnabled.ToString());
        PlayerPrefs.Save();
    }

    void Update()
    {
        updateMap();
    }
}
