/*
 * One cell in the shop list. ShopMenu sets boughtItem and shopItem, then calls Initialize.
 * Initialize draws the icon at native size scaled by spriteScale, shows the lock, locked
 * background and price for items not yet unlocked, and shows the selection when ShopManager
 * reports the item active. OnClick activates an unlocked item or passes a locked one to
 * ShopManager for unlocking.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Framework.Utils;
using Beebyte.Obfuscator;

public class ShopButton : MonoBehaviour
{
    public Sprite normalBackground;
    public Sprite lockedBackground;

    public Image backgroundImage;

    public Image icon;
    public Image lockImage;
    public Image selection;

    public RectTransform pricePanel;
    public TextMeshProUGUI textPrice;

    [HideInInspector]
    public BoughtItem boughtItem;
    [HideInInspector]
    public ShopItemData shopItem;

    bool _locked;
    bool _selected;

    public bool Locked
    {
        get { return _locked; }
        set { _locked = value; }
    }

    public bool Selected
    {
        get { return _selected; }
        set { _selected = value; }
    }

    /// <summary>
    /// Needs boughtItem and shopItem set beforehand. It can be called again at any time to redraw
    /// after the item's state changes.
    /// </summary>
    public void Initialize()
    {
        icon.sprite = shopItem.sprite;
        icon.SetNativeSize();
        icon.transform.localScale = Vector3.one * shopItem.spriteScale;

        if (boughtItem.unlocked.Value)
        {
            lockImage.gameObject.SetActive(false);
            backgroundImage.sprite = normalBackground;

            pricePanel.gameObject.SetActive(false);
            textPrice.gameObject.SetActive(false);
        }
        else
        {
            lockImage.gameObject.SetActive(true);
            backgroundImage.sprite = lockedBackground;

            pricePanel.gameObject.SetActive(true);
            textPrice.gameObject.SetActive(true);
            // A locked item shows its cost as plain text, so a cost of 150 shows "150".
            textPrice.text = shopItem.cost.ToString();
        }

        selection.gameObject.SetActive(PersistentAutoSingleton<ShopManager>.Get.IsItemActivated(boughtItem));
    }

    /// <summary>
    /// An unlocked item is activated only if it is not already active; a locked one goes to
    /// UnlockItem instead.
    /// </summary>
    [SkipRename]
	public void OnClick()
	{
		if (boughtItem.unlocked.Value)
		{
            if (!PersistentAutoSingleton<ShopManager>.Get.IsItemActivated(boughtItem))
            {
                PersistentAutoSingleton<ShopManager>.Get.ActivateItem(boughtItem);
            }
        }
		else
		{
            PersistentAutoSingleton<ShopManager>.Get.UnlockItem(boughtItem);
		}
	}
}
