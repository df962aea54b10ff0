/*
 * Shows a given distance string on its Text, reached through ins.
 */
using UnityEngine;

public class DistanceText : MonoBehaviour
{
    private UnityEngine.UI.Text text;

    public static DistanceText ins = null;

    void Awake()
    {
        ins = this;
        text = GetComponent<UnityEngine.UI.Text>();
    }

    public void updateDistance(string distance)
    {
        text.text = distance;
    }
}
