/*
 * Plays a one-time intro for the scene background. It picks a random pattern prefab, then raises
 * the forest, the ground wall and each pattern sprite from below with an overshoot, staggering
 * their start times through one running delay. Meanwhile a white full-screen fader fades out over
 * 0.8 seconds.
 */
using System;
using DG.Tweening;
using Framework.UI;
using Framework.Utils;
using Framework.View;
using UnityEngine;

public class BackgroundAnimator : MonoBehaviour
{
    public BackgroundPattern[] patternPrefabs;
    public Transform forest;
    public Transform groundWall;

    BackgroundPattern _pattern;

    void Start()
    {
        // The pattern is parented to this object and anchored at the camera's bottom edge.
        _pattern = Instantiate(patternPrefabs[RandomHelper.Int(patternPrefabs.Length)], new Vector3(0, CameraEx.Get.Bottom), Quaternion.identity, transform);

        float delay = 0.1f;
        float t = 0.5f;

        forest.transform.position = new Vector3(0, CameraEx.Get.Bottom + RandomHelper.RangeFull(-3.5f, -1.5f));
        SpriteRenderer sr = forest.GetComponent<SpriteRenderer>();
        // From(true) treats -2 as relative, so the forest starts 2 units lower and rises back to
        // its randomized spot.
        forest.DOMoveY(-2f, t).From(true).SetEase(Ease.OutBack).SetDelay(delay);
        sr.DOFade(0f, 0.1f).From().SetDelay(delay);

        delay += 0.2f;
        t = 0.6f;
        groundWall.DOMoveY(-2f, t).From(true).SetEase(Ease.OutBack).SetDelay(delay);

        delay = AnimatePattern(delay);

        FullScreenFader fader = FullScreenFader.Create(Color.white);
        fader.FadeOut(0.8f);
    }

    private float AnimatePattern(float delay)
    {
        float d = 0.45f;
        float step = 0.1f;

        SpriteRenderer[] spriteRenderers = _pattern.GetComponentsInChildren<SpriteRenderer>();
        // The sprite with the lowest sortingOrder animates first, so rear layers rise before front
        // ones.
        Array.Sort(spriteRenderers, (a, b) => a.sortingOrder - b.sortingOrder);

        foreach (var sr in spriteRenderers)
        {
            // The delay grows before each tween. Start passes in 0.3, so the first sprite starts
            // at 0.4s and the next at 0.5s.
            delay += step;
            sr.transform.DOMoveY(-4f, d).From(true).SetEase(Ease.OutBack).SetDelay(delay);
        }

        return delay;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
