using UnityEngine;

public class AICollision : MonoBehaviour
{
    /// <summary>
    /// Count of non-trigger colliders now inside this trigger; it returns to zero only when each
    /// enter is matched by an exit.
    /// </summary>
    private int collisions;

    /// <summary>
    /// Something solid entered the car's trigger (other triggers are not in the way)
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (!other.isTrigger)
            collisions++;
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.isTrigger)
            collisions--;
    }

    /// <summary>
    /// Check if something is in the car's way
    /// </summary>
    /// <returns></returns>
    public bool checkCollision()
    {
        return collisions > 0;
    }
}
