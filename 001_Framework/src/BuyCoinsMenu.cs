/*
 * Coin purchase screen run as a game state. On init it activates itself and labels four buttons
 * with coin amounts and cost text. Each click handler names its own product id, and Escape or
 * Close pops the state from GameStateManager.
 */
using Framework.States;
using Framework.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrilaBex;

public class BuyCoinsMenu : GameState
{
    public Button button1;
    public Button button2;
    public Button button3;
    public Button button4;

    public override void OnInit()
    {
        Activate();

        InitButton(button1, 10, "1 голос");
        InitButton(button2, 20, "2 голоса");
        InitButton(button3, 30, "3 голоса");
        InitButton(button4, 40, "4 голоса");
    }

    public override void OnCleanUp()
    {
        Deactivate();
    }

    public override void StateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
        }
    }

    void InitButton(Button button, int coinsNum, string cost)
    {
        // Transform.Find with a plain name searches only direct children, so each button needs
        // children named TextCoins and TextCost. For example, 20 becomes "20 " followed by the
        // coin word.
        button.transform.Find("TextCoins").GetComponent<TextMeshProUGUI>().text = coinsNum + " монет";
        button.transform.Find("TextCost").GetComponent<TextMeshProUGUI>().text = cost;
    }

    public void OnButton1Click()
    {
        BuyItem(@"coins_1");
    }

    public void OnButton2Click()
    {
        BuyItem(@"coins_2");
    }

    public void OnButton3Click()
    {
        BuyItem(@"coins_3");
    }

    public void OnButton4Click()
    {
        BuyItem(@"coins_4");
    }

    void BuyItem(string item)
    {
    }

    public void Close()
    {
        PersistentAutoSingleton<GameStateManager>.Get.PopState();
    }
}
