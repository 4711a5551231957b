/*
 * Serializable shop entries with sprite, cost and scale; armor entries add an absorbed-damage
 * value.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[Serializable]
public class ShopItemData
{
    public Sprite sprite;
    public ObscuredInt cost = 1;
    public float spriteScale = 1;
}

[Serializable]
public class ShopArmorItemData : ShopItemData
{
    public float absorbDamageValue = 100;
}
