/*
 * Opens the shop by pushing ShopMenu straight onto the state manager, then clicks its item
 * buttons. The first click on an item unlocks it and the second click activates it. Activating
 * another item moves the selection highlight to that item and updates the active armour index. The
 * coin menu's pack labels are checked, a pack click leaves the coins unchanged, and Escape returns
 * to the shop.
 */
using System.Linq;
using Framework.States;
using Framework.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    const string Items = "Canvas/ShopMenu/Items";

    /// <summary>
    /// Pushing ShopMenu directly skips the main menu's path into the shop. The half-second wait
    /// lets the buttons be created before they are collected.
    /// </summary>
    static ShopButton[] OpenShop()
    {
        GameHost.Boot();
        PersistentAutoSingleton<GameStateManager>.Get.PushState<ShopMenu>();
        Host.Wait(0.5f);
        return Host.Find(Items).GetComponentsInChildren<ShopButton>();
    }

    static bool On(Component part) => part.gameObject.activeInHierarchy;

    [Fact]
    public void ShopUnlocksThenActivatesAnItemAndRedrawsEveryButton()
    {
        var items = OpenShop();
        Assert.Equal("0", Host.Find("Canvas/ShopMenu/Coins").GetComponent<TextMeshProUGUI>().text);
        // The three items have icon scales 0.5, 0.75 and 1 and prices 10, 20 and 30. All of them
        // start locked with the price showing.
        Assert.Equal(new[] { 0.5f, 0.75f, 1f }, items.Select(b => b.icon.transform.localScale.x));
        Assert.Equal(new[] { "10", "20", "30" }, items.Select(b => b.textPrice.text));
        Assert.All(items, b => Assert.True(On(b.lockImage) && On(b.textPrice) && !On(b.selection)));

        // The click path matches the first cloned button, so these clicks reach item 0. The first
        // click unlocks it, hiding the lock, price panel and selection and showing the normal
        // background.
        TestHost.Run("click " + Items + "/ShopButton(Clone)");
        Host.Frame();
        Assert.False(On(items[0].lockImage) || On(items[0].pricePanel) || On(items[0].selection));
        Assert.Same(items[0].normalBackground, items[0].backgroundImage.sprite);
        Assert.True(On(items[1].lockImage));

        TestHost.Run("click " + Items + "/ShopButton(Clone)");
        Host.Frame();
        // A second click on the unlocked item activates it and shows its selection.
        Assert.True(On(items[0].selection));

        // The second item, unlocked then activated, takes the selection from the first.
        items[1].GetComponent<Button>().onClick.Invoke();
        items[1].GetComponent<Button>().onClick.Invoke();
        Assert.Equal(new[] { false, true, false }, items.Select(b => On(b.selection)));
        // The active armour index follows the activated item, and the third item stays locked.
        Assert.Equal(1, (int)PersistentAutoSingleton<ShopManager>.Get.activeArmor);
        Assert.True(On(items[2].lockImage));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CoinMenuFillsThePacksAndEscapeReturnsToTheShop()
    {
        OpenShop();
        TestHost.Run("click Canvas/ShopMenu/BuyCoins");
        Host.Wait(0.5f);
        var manager = PersistentAutoSingleton<GameStateManager>.Get;
        Assert.IsType<BuyCoinsMenu>(manager.ActiveState);
        string Label(int pack, string name) => Host.Find($"Canvas/BuyCoinsMenu/Pack{pack}/{name}").GetComponent<TextMeshProUGUI>().text;
        // Packs 1 to 4 show coin amounts of 10 to 40 and costs of 1 to 4.
        Assert.Equal(new[] { "10 монет", "20 монет", "30 монет", "40 монет" }, Enumerable.Range(1, 4).Select(i => Label(i, "TextCoins")));
        Assert.Equal(new[] { "1 голос", "2 голоса", "3 голоса", "4 голоса" }, Enumerable.Range(1, 4).Select(i => Label(i, "TextCost")));

        // BuyItem is empty as written: a pack's click buys nothing.
        TestHost.Run("click Canvas/BuyCoinsMenu/Pack1");
        Host.Frame();
        Assert.Equal(0, (int)PersistentAutoSingleton<ShopManager>.Get.coins);

        TestHost.Run("key Escape");
        Host.Wait(0.5f);
        Assert.IsType<ShopMenu>(manager.ActiveState);
        Assert.False(Host.Find("Canvas/BuyCoinsMenu").activeSelf);
        Assert.True(Host.Find("Canvas/ShopMenu").activeInHierarchy);
        // The shop still holds exactly three buttons after the round trip.
        Assert.Equal(3, Host.Find(Items).GetComponentsInChildren<ShopButton>().Length);
        Assert.Empty(Host.Exceptions);
    }
}
