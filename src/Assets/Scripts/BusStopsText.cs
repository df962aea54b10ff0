/*
 * Shows bus-stop progress as current/count, such as "2/3", reached through ins.
 */
using UnityEngine;

public class BusStopsText : MonoBehaviour
{
    private UnityEngine.UI.Text text;

    public static BusStopsText ins = null;

    void Awake()
    {
        ins = this;
        text = GetComponent<UnityEngine.UI.Text>();
    }

    public void updateBusStops(int current, int count)
    {
        text.text = current.ToString() + "/" + count.ToString();
    }
}
