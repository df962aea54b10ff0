using UnityEngine;

public class AIPlane : MonoBehaviour
{
    /// <summary>
    /// Use this for initialization
    /// </summary>
	void Start ()
    {
	}

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
        // The target is only one unit ahead, so a frame moves at most one unit: 0.5 at 60 fps.
        transform.position = Vector3.MoveTowards(transform.position, transform.position + transform.forward, Time.deltaTime * 30);
    }
}
