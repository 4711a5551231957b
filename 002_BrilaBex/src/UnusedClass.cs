/*
 * A plain class, not a MonoBehaviour, whose constructor writes a fixed message to the Unity log.
 */
using UnityEngine;

public class UnusedClass
{
    private string _text = "Sample";

    public UnusedClass()
    {
        Debug.Log("This class is not used and will be excluded from build. You will never see this message!");
    }
}
