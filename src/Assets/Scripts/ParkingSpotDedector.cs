/*
 * Reports the player's bus entering, staying in and leaving this trigger to GameManager.ins,
 * passing the BusStopManager found two levels up the hierarchy for enter and stay.
 */
using UnityEngine;

public class ParkingSpotDedector : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        // Both the tag and the name bodyMain must match, so only that one bus collider fires the
        // events, not every tagged part.
        if (other.gameObject.CompareTag("PlayerBus")) {
            if (other.gameObject.name.Equals("bodyMain"))
            {
                GameManager.ins.busStopEnter(transform.parent.parent.GetComponent<BusStopManager>(), transform);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("PlayerBus")) {
            if (other.gameObject.name.Equals("bodyMain")) {
                GameManager.ins.busStopExit(transform);
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("PlayerBus"))
        {
            if (other.gameObject.name.Equals("bodyMain"))
            {
                GameManager.ins.busStopStay(transform.parent.parent.GetComponent<BusStopManager>(), transform);
            }
        }
    }
}
