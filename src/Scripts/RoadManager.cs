/*
 * A road segment removes itself once the player's bus is more than 1000 units from its EndPoint
 * child. checkRemove checks this at most once per second through updateTime and refetches the bus
 * if the reference is lost. Before destroying the object, it tells InfiniteRoadManager its index.
 */
using UnityEngine;

public class RoadManager : MonoBehaviour {

    public int index;
    float updateTime;
    Transform bus;
    Transform endPoint;

    // Use this for initialization
    void Start () {
        updateTime = 0;
        endPoint = transform.FindChild ("EndPoint");
        getPlayerBus ();
    }

    // Update is called once per frame
    void Update () {
    }

    void getPlayerBus () {
        bus = GameManager.ins.getBus();
    }

    void checkRemove () {
        if (updateTime > Time.time) return;
        if (bus == null) getPlayerBus ();
        if ((bus.position - endPoint.position).magnitude > 1000) {
            InfiniteRoadManager.ins.removeRoad (index);
            Destroy (gameObject);
        }
        updateTime = Time.time + 1.0f;
    }

    void OnDestroy() {
    }
}
