using UnityEngine;

/// <summary>
/// Marks a background prefab so BackgroundAnimator can hold it by type.
/// </summary>
public class BackgroundPattern : MonoBehaviour
{
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
