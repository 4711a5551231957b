/*
 * Stretches the attached sprite to cover the zoomed camera view. Awake caches the renderer so that
 * Start, and any later OnResize call, can resize it.
 */
using Framework.View;
using UnityEngine;

public class Background : MonoBehaviour
{
    SpriteRenderer _sprite;

    private void Awake()
    {
        _sprite = GetComponent<SpriteRenderer>();
    }

    // Use this for initialization
    void Start()
    {
        OnResize();
    }

    public void OnResize()
    {
        _sprite.SetWidthHeight(CameraEx.Get.ScreenWidthZoomed, CameraEx.Get.ScreenHeightZoomed);
    }
}
