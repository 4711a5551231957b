using UnityEngine;

/// <summary>
/// A tower's health bar: the fill is scaled along x to Value.
/// </summary>
public class HpBar : MonoBehaviour
{
    /// <summary>
    /// Full at x scale 1, pivoted at its left end so it shrinks towards it.
    /// </summary>
    public Transform fill;

    private float _value = 1f;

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
}
