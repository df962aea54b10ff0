/*
 * Keeps a stop's parking-spot triggers active only while it is GameManager's current stop. Loading
 * walks each waiting passenger to the bus doors and reports each one, then the whole load, to
 * GameManager. Unloading spawns passengers at the doors, one per second.
 */
using UnityEngine;
using System.Collections;

public class BusStopManager : MonoBehaviour
{
    public Transform[] passengers;
    public Transform passengerPrefab;

    private const float WalkSpeed = 4.0f;
    private GameObject parkingSpots;

    void Start()
    {
        // Finds the ParkingSpots child by name, so a stop without it fails here.
        parkingSpots = transform.FindChild("ParkingSpots").gameObject;
    }

    /// Only the current bus stop can be served
    void Update()
    {
        parkingSpots.SetActive(transform == GameManager.ins.getCurrentBusStop());
    }

    private Transform getBusDoors()
    {
        return GameManager.ins.getBus().FindChild("body_main").FindChild("Doors");
    }

    public IEnumerator loadSinglePassenger()
    {
        yield return new WaitForSeconds(1);

        Transform doors = getBusDoors();

        // Each slot is cleared before use, so a passenger is loaded only once. Empty slots are
        // skipped.
        for (int i = 0; i < passengers.Length; i++)
        {
            Transform passenger = passengers[i];
            passengers[i] = null;

            if (passenger == null) {
                continue;
            }

            // Moves 4 units per second, one step per frame, until within 0.1 of the doors. The
            // doors' position is read every frame, so the target follows the bus.
            while ((doors.position - passenger.position).magnitude > 0.1f)
            {
                passenger.GetComponent<PassengerController>().walkToTarget(doors);
                passenger.position = Vector3.MoveTowards(passenger.position, doors.position, WalkSpeed * Time.deltaTime);
                yield return null;
            }

            GameManager.ins.OnSinglePassengerLoaded(passenger);
        }

        parkingSpots.SetActive(false);
        GameManager.ins.OnPassengersLoaded();
    }

    public IEnumerator unloadRandomPassenger(int count)
    {
        for (int i = 0; i < count; i++)
        {
            yield return new WaitForSeconds(1);

            GameManager.ins.OnSinglePassengerUnLoaded();

            Transform doors = getBusDoors();
            Transform passenger = Instantiate(passengerPrefab, doors.position, doors.rotation) as Transform;
            passenger.GetComponent<PassengerController>().walkAfterUnload();
        }
    }

    /// <summary>
    /// Forwards each yield of unloadRandomPassenger, then hides the parking spots and reports that
    /// unloading is done.
    /// </summary>
    public IEnumerator unLoadSinglePassenger(int count)
    {
        IEnumerator unload = unloadRandomPassenger(count);

        while (unload.MoveNext())
        {
            yield return unload.Current;
        }

        parkingSpots.SetActive(false);
        GameManager.ins.OnPassengersUnLoaded();
    }
}
