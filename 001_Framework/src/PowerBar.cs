using DG.Tweening;
using UnityEngine;

/// <summary>
/// The throw power shown while aiming: the fill is scaled along x to Value, and the bar's sprites
/// fade in and out.
/// </summary>
public class PowerBar : MonoBehaviour
{
    private const float FADE_DURATION = 0.2f;

    /// <summary>
    /// Full at x scale 1, pivoted at its left end.
    /// </summary>
    public Transform fill;

    private float _value;
    private bool _shown;

    /// <summary>
    /// 0..1; values outside are clamped.
    /// </summary>
    public float Value
    {
        get { return _value; }
        set
        {
            _value = Mathf.Clamp01(value);
            Vector3 scale = fill.localScale;
            scale.x = _value;
            fill.localScale = scale;
        }
    }

    public void FadeIn()
    {
        _shown = true;
        foreach (SpriteRenderer renderer in GetComponentsInChildren<SpriteRenderer>())
        {
            renderer.DOFade(1f, FADE_DURATION);
        }
    }

    /// <summary>
    /// Deactivates the bar when the fade ends, unless FadeIn was called meanwhile.
    /// </summary>
    public void FadeOut()
    {
        _shown = false;
        Tweener fade = null;
        foreach (SpriteRenderer renderer in GetComponentsInChildren<SpriteRenderer>())
        {
            fade = renderer.DOFade(0f, FADE_DURATION);
        }

        if (fade == null)
        {
            gameObject.SetActive(false);
            return;
        }

        fade.OnComplete(() =>
        {
            // The bar may have been destroyed with its thrower meanwhile.
            if (!_shown && this)
            {
                gameObject.SetActive(false);
            }
        });
    }
}
