/*
 * Shows the end-of-run results panel in one of three forms: level completed, crashed, or scored
 * run. Each form fills the same text fields from GameManager's totals, picks the buttons to show,
 * toggles the background, and calls GameManager.saveStats when shown. All three share one status
 * flag, so a call matching the current state returns without doing anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class SuccessWindow : MonoBehaviour {
    public Image windowBackground;
    public Text windowText;
    public Button nextButton;
    public Button restartButton;
    public Button backButton;
    public Button oneHourPlayBonusButton;
    public Button twentyMinutePlayBonusButton;
    public Button rateButton;
    public Text titleText;
    public Text detailText;
    public Text totalMoneyText;
    public Text totalXPText;
    public Text timeBonusText;
    public Text moneyFeeText;
    public Text xpFeeText;
    public Text damageCostText;
    public Text balanceText;
    public Image loadingImage;
    bool status;
    public static SuccessWindow ins;

    void Awake() {
        ins = this;
    }
	
	// Use this for initialization
	void Start () {
        status = false;
        windowBackground.gameObject.SetActive(false);
        loadingImage.gameObject.SetActive (false);
        oneHourPlayBonusButton.gameObject.SetActive (false);
        twentyMinutePlayBonusButton.gameObject.SetActive (false);
	}

    public void hideOneHourBonusButton () {
        oneHourPlayBonusButton.gameObject.SetActive (false);
    }

    public void hideTwentyMinuteBonusButton () {
        twentyMinutePlayBonusButton.gameObject.SetActive (false);
    }

    public void showSuccess(bool bshow) {
        if (status == bshow) return;
        // The rate button is hidden before level 4 and is never turned back on in this class.
        if (GameManager.ins.getCurrentLevel () < 4) {
            rateButton.gameObject.SetActive (false);
        }
        loadingImage.gameObject.SetActive (false);
        oneHourPlayBonusButton.gameObject.SetActive (false);
        twentyMinutePlayBonusButton.gameObject.SetActive (false);
        // At most one bonus button appears. A played time of 3600 or more shows the one-hour
        // button, otherwise 1200 or more shows the twenty-minute button.
        if (GameManager.ins.getTimePlayed () >= 3600) oneHourPlayBonusButton.gameObject.SetActive (true);
        else if (GameManager.ins.getTimePlayed () >= 1200) twentyMinutePlayBonusButton.gameObject.SetActive (true);
        Color color = new Color (0.0f, 1.0f, 0.0f);
        titleText.color = color;
        titleText.text = "LEVEL COMPLETED!";
        detailText.text = string.Empty;
        totalMoneyText.text = "Money earned: $" + (GameManager.ins.money + GameManager.ins.trafficViolationMoney);
        totalXPText.text = "XP earned: " + (GameManager.ins.xp + GameManager.ins.trafficViolationXP);
        // The bonus is one third of the time left as money and one half as XP, truncated. For
        // example, 95 time left gives $31 and XP 47.
        timeBonusText.text = "Time bonus: $" + (int)(GameManager.ins.getTimeLeft() / 3) + ", XP " + (int)(GameManager.ins.getTimeLeft() / 2);
        moneyFeeText.text = "Traffic violation fines: $" + GameManager.ins.trafficViolationMoney + ", XP " + GameManager.ins.trafficViolationXP;
        xpFeeText.text = string.Empty;
        damageCostText.text = "Damage cost: $" + (int)GameManager.ins.damage;
        // The money and XP labels above are built from the totals before this adjustment. The
        // balance line below includes the damage deduction and the time bonus. Casting before
        // dividing gives the same bonus as the label for non-negative time left.
        if (bshow) {
            GameManager.ins.money -= (int)GameManager.ins.damage;
            GameManager.ins.money += (int)GameManager.ins.getTimeLeft() / 3;
            GameManager.ins.xp += (int)GameManager.ins.getTimeLeft() / 2;
        }
        balanceText.text = "Balance: $" + (GameManager.ins.savedMoney + GameManager.ins.money) + ", XP " + (GameManager.ins.savedXP + GameManager.ins.xp);
        restartButton.gameObject.SetActive(false);
        // Next is offered only while the current level is below LevelManager's level count, so the
        // last level ends without it.
        if (GameManager.ins.getCurrentLevel() < LevelManager.ins.levelCount)
        {
            nextButton.gameObject.SetActive(true);
        }
        else
        {
            nextButton.gameObject.SetActive(false);
        }
        windowBackground.gameObject.SetActive(bshow);
        // Stats are saved after the damage and bonus adjustments, so the saved totals match the
        // balance shown.
        if (bshow)
            GameManager.ins.saveStats();
        status = bshow;
    }
	
    public void showFail(bool bshow) {
        if (status == bshow) return;
        loadingImage.gameObject.SetActive (false);
        rateButton.gameObject.SetActive (false);
        Color color = new Color (1.0f, 0.0f, 0.0f);
        titleText.color = color;
        titleText.text = "CRASHED!";
        detailText.text = string.Empty;
        totalMoneyText.text = "Money earned: $" + (GameManager.ins.money + GameManager.ins.trafficViolationMoney);
        totalXPText.text = "XP earned: " + (GameManager.ins.xp + GameManager.ins.trafficViolationXP);
        timeBonusText.text = string.Empty;
        moneyFeeText.text = string.Empty;
        xpFeeText.text = string.Empty;
        damageCostText.text = string.Empty;
        // A crash applies no time bonus or damage cost; the total is simply saved plus current
        // money and XP.
        balanceText.text = "Total: $" + (GameManager.ins.savedMoney + GameManager.ins.money) + ", XP " + (GameManager.ins.savedXP + GameManager.ins.xp);
        restartButton.gameObject.SetActive(true);
        nextButton.gameObject.SetActive(false);
        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
        if (bshow)
            GameManager.ins.saveStats();
    }

    public void showFailWithScore(bool bshow, int score) {
        if (status == bshow) return;
        loadingImage.gameObject.SetActive (false);
        float totalDistanceTraveled = PlayerPrefs.GetFloat ("totalDistanceTraveled", 0.0f);
        // Hides the rate button until the stored total distance reaches 20.
        if (totalDistanceTraveled < 20.0f) {
            rateButton.gameObject.SetActive (false);
        }
        Color color = new Color (0.0f, 1.0f, 0.0f);
        titleText.color = color;
        titleText.text = "Score: " + score.ToString ();
        detailText.text = string.Empty;
        // The top-score check compares GameManager.score, not the score parameter that is shown in
        // the title.
        if (GameManager.ins.score > GameManager.ins.topScore) {
            detailText.text = "New Top Score!";
        }
        totalMoneyText.text = "Money: $" + GameManager.ins.money;
        totalXPText.text = string.Empty;
        timeBonusText.text = "Distance: " + GameManager.ins.getDistanceStringKM () + " km";
        if (GameManager.ins.travelDistance > GameManager.ins.topTravelDistance) {
            timeBonusText.text += " - NEW TOP DISTANCE!";
        }
        moneyFeeText.text = string.Empty;
        xpFeeText.text = string.Empty;
        damageCostText.text = string.Empty;
        balanceText.text = "Total Money: $" + (GameManager.ins.savedMoney + GameManager.ins.money);
        restartButton.gameObject.SetActive(true);
        nextButton.gameObject.SetActive(false);
        windowBackground.gameObject.SetActive(bshow);
        status = bshow;
        if (bshow)
            GameManager.ins.saveStats();
     }

    /// <summary>
    /// Only switches the loading image on. Every show method switches it off again.
    /// </summary>
    public void showLoading () {
        loadingImage.gameObject.SetActive (true);
    }
	
	// Update is called once per frame
	void Update () {
	}
}
