/*
 * A component that writes a fixed message to the Unity log when Awake runs.
 */
using UnityEngine;

public class UnusedMonoBehaviour : MonoBehaviour
{
    public void Awake()
    {
        Debug.Log("This class is not used and will be excluded from build. You will never see this message!");
    }
}
