/*
 * Component that logs a fixed line from Awake; MainMenu adds it by type name.
 */
using UnityEngine;

public class PlayGame : MonoBehaviour
{
    void Awake()
    {
        Debug.Log("[PlayGame] This class nowhere referenced but will not be excluded from build. I am created by Reflection");
    }
}
