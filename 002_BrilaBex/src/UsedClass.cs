/*
 * A component that logs a fixed line from Awake, once per instance.
 */
using UnityEngine;

public class UsedClass : MonoBehaviour
{
    public void Awake()
    {
        Debug.Log("This class is referenced in the scene");
    }
}
