/*
 * Displays the player's money on the attached Text; updateMoney replaces the shown value with the
 * given amount rather than adding to it.
 */
using UnityEngine;

public class MoneyText : MonoBehaviour
{
    private UnityEngine.UI.Text text;
    private int money;

    public static MoneyText ins = null;

    void Awake()
    {
        ins = this;
        text = GetComponent<UnityEngine.UI.Text>();
        money = 0;
    }

    void Start()
    {
    }
	
    public void updateMoney(int amount)
    {
		money = amount;
        text.text = money.ToString();
	}
    
    void Update()
    {
    }
}
