/*
 * Tracks shop state for each armor entry of ShopData: an unlocked flag and an id equal to the
 * entry's index. It also holds which armor is active and the coin count.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Framework.Mobile;
using Framework.Utils;
using UnityEngine;

public enum ShopType
{
    ARMOR,
    COINS
}

public class BoughtItem
{
    public ObscuredInt id;
    public ObscuredBool unlocked;
    public ShopType type;

    public BoughtItem(int id, ShopType type)
    {
        this.id = id;
        this.type = type;
    }
}

public class ShopManager : PersistentAutoSingleton<ShopManager>
{
    public ObscuredInt coins;

    public BoughtItem[] armorItems;
    /// <summary>
    /// -1 means no armor is active; ActivateItem stores the chosen item's id here.
    /// </summary>
    public ObscuredInt activeArmor = -1;

    public void Awake()
    {
        var data = ShopData.Get;
        // Ids follow array order, so UnlockItem can index armorItems by item.id.
        armorItems = new BoughtItem[(data.armor.Length)];
        int i = 0;
        foreach (ShopArmorItemData item in data.armor)
        {
            armorItems[i] = new BoughtItem(i, ShopType.ARMOR);
            ++i;
        }
    }


    public void ParseData(string jsonString)
    {
        
    }

    public void BuyCoins()
    {
    }

    public bool IsItemActivated(BoughtItem item)
    {
        switch (item.type)
        {
            case ShopType.ARMOR:
                return activeArmor == item.id;
        }
        // Types other than ARMOR are never reported as activated, and ActivateItem and UnlockItem
        // ignore them.
        return false;
    }

    public void ActivateItem(BoughtItem item)
    {
        switch (item.type)
        {
            case ShopType.ARMOR:
                activeArmor = item.id;
                break;
        }
    }

    public void UnlockItem(BoughtItem item)
    {
        switch (item.type)
        {
            case ShopType.ARMOR:
                armorItems[item.id].unlocked = true;
                break;
        }
    }
}
