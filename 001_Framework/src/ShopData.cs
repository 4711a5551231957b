/*
 * Asset listing armor entries; ShopManager sizes its bought-item array from it.
 */
using UnityEngine;
using Framework.Utils;

[CreateAssetMenu(menuName = "Game/ShopData")]
public class ShopData : SingletonScriptableObject<ShopData>
{
    public ShopArmorItemData[] armor;
}
