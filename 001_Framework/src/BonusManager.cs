/*
 * Spawns healing bonuses near the player and keeps a list of the ones still alive. Each frame,
 * Update may create a bonus: there is a small random chance in every frame, and an extra chance
 * while the player's Hp is below minHpForBonus. A new bonus is made only when none is alive, so at
 * most one exists at a time. A bonus removes itself once it is used, and Update then drops it from
 * the list.
 */
using DG.Tweening;
using Framework.Events;
using Framework.Math;
using Framework.Physics;
using Framework.Utils;
using Framework.View;
using System.Collections.Generic;
using UnityEngine;

public class BonusManager : MonoBehaviour
{
    public GameObject hpBonusPrefab;

    /// <summary>
    /// Bonuses made by MakeHpBonus; entries become null once Unity destroys their objects.
    /// </summary>
    private List<GameObject> _hpBonuses;

    public int minHpForBonus = 45;

    [Header("Global")]
    public float minOffsetFromPlayer = 2f;
    public float maxOffsetFromPlayer = 4.5f;

    private void Awake()
    {
        _hpBonuses = new List<GameObject>();
    }
    private void Start()
    {
    }

    private void Update()
    {
        // Either condition can trigger a spawn, so low Hp adds to the base chance rather than
        // replacing it.
        if ((GameManager.main.player.Hp < minHpForBonus && RandomHelper.Float(1000f) < 1f) ||
            (RandomHelper.Float(1800f) < 1f))
        {
            if (_hpBonuses.Count == 0)
                MakeHpBonus();
        }

        // Unity objects compare equal to null after being destroyed. This loop walks backwards so
        // RemoveAt does not shift entries that have not been checked yet.
        for (int i = _hpBonuses.Count - 1; i >= 0; --i)
        {
            var obj = _hpBonuses[i];
            if (obj == null)
                _hpBonuses.RemoveAt(i);
        }
    }

    /// <summary>
    /// Destroys every tracked bonus and empties the list, so the next spawn check finds Count at
    /// zero.
    /// </summary>
    public void Clear()
    {
        foreach (var bonus in _hpBonuses)
        {
            Destroy(bonus);
        }
        _hpBonuses.Clear();
    }

    private void MakeHpBonus()
    {
        var bonus = Instantiate(hpBonusPrefab);
        bonus.transform.SetParent(transform);
        bonus.transform.position = GetPositionForBonus();

        _hpBonuses.Add(bonus);
    }

    /// <summary>
    /// With rightHand set, the bonus goes to the left of the player by an offset drawn between the
    /// min and max offsets, and otherwise to the right. The height stays inside the camera, inset
    /// by minOffsetFromPlayer from the top and bottom.
    /// </summary>
    private Vector3 GetPositionForBonus()
    {
        Vector3 position = new Vector3();

        if (GameSettings.rightHand.Value)
        {
            position.x = GameManager.main.player.transform.position.x - RandomHelper.RangeFull(minOffsetFromPlayer, maxOffsetFromPlayer);
        }
        else
        {
            position.x = GameManager.main.player.transform.position.x + RandomHelper.RangeFull(minOffsetFromPlayer, maxOffsetFromPlayer);
        }

        position.y = RandomHelper.RangeFull(CameraEx.Get.Bottom + minOffsetFromPlayer, CameraEx.Get.Top - minOffsetFromPlayer);
        return position;
    }
}
