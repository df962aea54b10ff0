using UnityEngine;
using UnityEngine.UI;

public class SpeedManager : MonoBehaviour {
    Text text;
    Transform bus;
    public static SpeedManager ins;

    void Awake() {
        ins = this;
        text = GetComponent<Text>();
    }

    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {
        // "0." rounds to a whole number with no decimal point, so 42.6 shows as "43".
        text.text = string.Format ("{0:0.}", GameManager.ins.getSpeed ());
    }
}
