/*
 * Declares an empty ScriptableObject type with no fields or behavior.
 */
using UnityEngine;

using Framework.Utils;

public class Inventory : ScriptableObject 
{
}
