/*
 * Owns one thrower and its hit points. Awake spawns the thrower as a child and links it back, and
 * Start shows the flag for the player and turns one side 180° about Y. Hit lowers hit points,
 * dispatches hit or kill events and tweens the bar. Once the thrower reports FinnalyDestroyed, or
 * ImmediateKill is called, the tower is removed a single time, either by sinking it below the
 * camera or by destroying it at once.
 */
using Framework.Mobile;
using Framework.Utils;
using Framework.View;
using DG.Tweening;
using UnityEngine;

public class Tower: MonoBehaviour
{
    public const float WIDTH_BOUNDS_OFFSET = 1.7f;
    public const float TOWER_MAX_HEIGHT = 5f;
    public const float TOWER_MIN_HEIGHT = 2.5f;

    public Thrower throwerPrefab;

    public HpBar hpBar;

    public GameObject flag;

    public bool isPlayer;
    private Thrower _thrower;
    private bool _hiding;

    /// <summary>
    /// Hit points run from 0 to 100, and the bar shows them divided by 100.
    /// </summary>
    private float _hitPoints = 100;

    public Thrower thrower
    {
        get
        {
            return _thrower;
        }
    }

    public void RestoreHp()
    {
        _hitPoints = 100;
        hpBar.Value = 1f;
    }

    public float Hp
    {
        get { return _hitPoints; }
    }

    /// <summary>
    /// Ignored once at 0 so death is dispatched only once; hit points are clamped to 0 before the
    /// bar tweens, e.g. 100 minus 30 tweens the bar to 0.7 over 0.3 s.
    /// </summary>
    public void Hit(float damage)
    {
        if (_hitPoints <= 0)
        {
            return;
        }
        
        _hitPoints -= damage;
        
        if (_hitPoints <= 0)
        {
            // Dispatched with the thrower before hit points are clamped to 0 and Kill is called.
            GameEventDispatcher.inst.DispatchWith(GameEvent.onThrowerKilled, _thrower);
            if (isPlayer)
            {
                VibrationManager.Get.Vibrate(VibrationType.NotificationError);
            }
            _hitPoints = 0;
            _thrower.Kill();
        }
        else if (isPlayer)
        {
            VibrationManager.Get.Vibrate(VibrationType.ImpactLight);
            GameEventDispatcher.inst.DispatchWith(GameEvent.onPlayerHit, null);
        } 
        else
        {
            GameEventDispatcher.inst.DispatchWith(GameEvent.onEnemyHit, null);
        }
        DOTween.To(() => hpBar.Value, x => hpBar.Value = x, _hitPoints * 0.01f, 0.3f);
    }

    public void SetPos(float x, float y)
    {
        transform.position = new Vector3(x, y);
    }

    private void CreateThrower()
    {
        _thrower = Instantiate(throwerPrefab.gameObject, transform.position, Quaternion.identity, transform).GetComponent<Thrower>();
        _thrower.tower = this;
    }

    private void Awake()
    {
        CreateThrower();
    }

    private void Start()
    {
        // The player's thrower turns when not right-handed and the enemy's turns when
        // right-handed, so the two always face opposite ways.
        if (isPlayer)
        {
            flag.SetActive(true);
            if (!GameSettings.rightHand)
            {
                _thrower.transform.eulerAngles = new Vector3(0, 180f, 0);
            }
        }
        else
        {
            if (GameSettings.rightHand)
            {
                _thrower.transform.eulerAngles = new Vector3(0, 180f, 0);
            }
        }
    }
    
    public void ImmediateKill(bool withAnimation)
    {
        // _hiding is shared with Update, so whichever path comes first removes the tower and the
        // other does nothing.
        if (!_hiding)
        {
            _hiding = true;
            if (withAnimation)
            {
                KillAnimated();
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    private void Update()
    {
        if (_thrower.FinnalyDestroyed && !_hiding)
        {
            _hiding = true;
            KillAnimated();
        }
    }

    private void KillAnimated()
    {
        // Sinks to 2 units below the camera's bottom edge over 1 s, then destroys the tower.
        transform.DOMoveY(CameraEx.Get.Bottom - 2, 1f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
