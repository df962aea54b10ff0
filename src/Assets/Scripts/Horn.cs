/*
 * Plays the horn from the start at full volume on startHorn; after stopHorn, Update lowers the
 * volume by 4 per second while the clip plays.
 */
using UnityEngine;

public class Horn : MonoBehaviour
{
    private bool fadeout;

    void Start()
    {
        fadeout = false;
    }

    void Update()
    {
        if (fadeout && audio.isPlaying) {
            audio.volume -= Time.deltaTime * 4;
        }
    }

    public void startHorn()
    {
        fadeout = false;
        audio.Stop();
        audio.volume = 1;
        audio.Play();
    }

    public void stopHorn()
    {
        fadeout = true;
    }
}
