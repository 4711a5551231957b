/*
 * Shop state that shows the coin count on init and builds one ShopButton per armor entry in
 * ShopData. Each entry is paired by index with ShopManager.armorItems. Every button click redraws
 * all buttons so that lock, price and selection reflect the change. Buy Coins pushes BuyCoinsMenu,
 * whose Close pops back.
 */
using Framework.States;
using Framework.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopMenu : GameState
{
    public GameObject itemsListContent;

    public Button btnBuyCoins;
    public TextMeshProUGUI textCoinsNum;

    public GameObject shopButtonPrefab;

    public override void OnInit()
    {
        textCoinsNum.text = PersistentAutoSingleton<ShopManager>.Get.coins.ToString();
        CreateItems();
    }

    private void DeleteItems()
    {
        var items = itemsListContent.GetComponentsInChildren<ShopButton>();
        foreach (var item in items)
        {
            Destroy(item.gameObject);
        }
    }

    private void RefreshItems()
    {
        // GetComponentsInChildren skips inactive objects by default, so only active buttons are
        // redrawn.
        var items = itemsListContent.GetComponentsInChildren<ShopButton>();
        foreach (var item in items)
        {
            item.Initialize();
        }
    }

    private void CreateItems()
    {
        int index = 0;
        var shopManager = PersistentAutoSingleton<ShopManager>.Get;

        foreach (var item in SingletonScriptableObject<ShopData>.Get.armor)
        {
            var go = Instantiate(shopButtonPrefab, itemsListContent.transform);
            var shopButton = go.GetComponent<ShopButton>();
            // Pairing by position means armorItems needs at least as many entries as the armor
            // list.
            var boughtItem = shopManager.armorItems[index];

            shopButton.boughtItem = boughtItem;
            shopButton.shopItem = item;
            shopButton.Initialize();

            // shopButton is declared inside the loop, so each listener captures its own button.
            shopButton.GetComponent<Button>().onClick.AddListener(() => { OnItemClick(shopButton); });

            ++index;
        }
    }

    void OnItemClick(ShopButton button)
    {
        RefreshItems();
    }

    public void OnBuyCoinsClick()
    {
        PersistentAutoSingleton<GameStateManager>.Get.PushState<BuyCoinsMenu>();
    }

    public void Close()
    {
    }
}
