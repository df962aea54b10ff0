/*
 * Alternates green and red phases, starting green. Each call of checkRedLight during a red phase
 * reports at most one violation to GameManager.
 */
using UnityEngine;

public class TrafficLightsEU : MonoBehaviour
{
    public float redTime;
    public float greenTime;
    public MeshRenderer redLight;
    public MeshRenderer greenLight;

    private bool red;
    private bool violated;
    private float switchTime;

    void Start()
    {
        setRed(false);
    }

    void Update()
    {
        if (switchTime <= Time.time) {
            setRed(!red);
        }
    }

    private void setRed(bool bred)
    {
        red = bred;
        violated = false;
        redLight.enabled = red;
        greenLight.enabled = !red;
        // The next switch time is measured from this switch, so each phase lasts its own
        // configured time.
        switchTime = Time.time + (red ? redTime : greenTime);
    }

    public void checkRedLight()
    {
        if (!red || violated) {
            return;
        }

        violated = true;
        GameManager.ins.redLightViolation();
    }
}
