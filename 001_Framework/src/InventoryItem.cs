using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

// This scriptable object represents a single item
public class InventoryItem : ScriptableObject
{
    public Sprite sprite;
    public ObscuredInt cost = 1;
    public float spriteScale = 1;
}
