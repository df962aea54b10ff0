using UnityEngine;
using UnityEngine.UI;

public class ScoreText : MonoBehaviour {
    Text text;
    int score;
    public static ScoreText ins;

    void Awake() {
        ins = this;
        text = GetComponent<Text>();
        score = 0;
    }

    // Use this for initialization
    void Start () {
	
    }
    
    public void updateScore (int amount) {
        score = amount;
        text.text = score.ToString ();
    }

    // Update is called once per frame
    void Update () {
	}
}
