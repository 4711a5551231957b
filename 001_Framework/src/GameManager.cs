/*
 * StartPlay removes old towers and spawns a player tower and one AI enemy on opposite halves of
 * the screen. It raises them from below the screen and enables the joystick after
 * startDelaySeconds. Update turns joystick input into the player's aiming and throws, and starts
 * NextLevel once when every enemy is dead. On onThrowerKilled, an enemy death scores and moves the
 * player tower. A player death dispatches onGameOver, which freezes enemies, disables input and
 * shows the game-over state a second later.
 */
using DG.Tweening;
using Framework.Audio;
using SNLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using Framework.Events;
using Framework.Math;
using Framework.States;
using Framework.UI;
using Framework.Utils;
using Framework.View;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    private static GameManager _instance;

    [Header("Prefabs")]
    public Tower towerPrefab;

    [Header("Initializations")]
    public Transform groundWall;
    public VirtualJoystick controlJoystick;
    [Space]
    public AudioClip startPlay;

    [HideInInspector]
    public Tower player;
    private List<Tower> _enemies;

    /// <summary>
    /// Fetched only in StartPlay, so ClearAll and OnGameOver expect StartPlay to have run first.
    /// </summary>
    private BonusManager _bonusManager;

    [Header("Params")]
    public float startDelaySeconds = 1f;
    public float waitForNextLevelSeconds = 1.8f;

    private ScoreManager _scoreManager;

    private bool _started;
    private bool _gameOver;

    /// <summary>
    /// Stored in radians. It starts at π with the right-hand setting, pointing toward negative x
    /// where the enemy side is, and at 0 otherwise. It is reused when the joystick axis is zero.
    /// </summary>
    private float _lastPlayerJoystickAngle;

    /// <summary>
    /// Stops Update from starting NextLevel every frame while all enemies stay dead;
    /// GenerateEnemies clears it.
    /// </summary>
    private bool _newEnemiesGenerated;

    public static GameManager main
    {
        get
        {
            return _instance;
        }
    }

    public bool GameOver
    {
        get { return _gameOver; }
    }

    private void Awake()
    {
        _instance = this;
        _scoreManager = new ScoreManager();
        _enemies = new List<Tower>();
    }

    private void OnGameOver(FEvent e)
    {
        // Marking enemy throwers as gameOver makes AiController.Update stop driving them.
        for (int i = 0; i < _enemies.Count; ++i)
        {
            _enemies[i].thrower.gameOver = true;
        }

        controlJoystick.enabled = false;
        _bonusManager.enabled = false;
        _scoreManager.OnGameOver();

        StartCoroutine(ShowGameOver());
    }

    private IEnumerator ShowGameOver()
    {
        yield return new WaitForSeconds(1f);

        GameStateManager.Get.PushState<GameoverMenu>();
    }

    private void OnEnable()
    {
        GameEventDispatcher.inst.AddListener<FEvent>(GameEvent.onGameOver, OnGameOver);
        GameEventDispatcher.inst.AddListener<FEvent>(GameEvent.onThrowerKilled, OnThrowerKilled);
    }

    private void OnDisable()
    {
        GameEventDispatcher.inst.RemoveListener<FEvent>(GameEvent.onGameOver, OnGameOver);
        GameEventDispatcher.inst.RemoveListener<FEvent>(GameEvent.onThrowerKilled, OnThrowerKilled);
    }

    private void OnThrowerKilled(FEvent e)
    {
        // Whether the killed Thrower in e.Data belongs to the player decides between game over and
        // scoring.
        Thrower thrower = e.Data as Thrower;

        if (thrower.tower.isPlayer)
        {
            _gameOver = true;
            GameEventDispatcher.inst.DispatchWith(GameEvent.onGameOver);
        }
        else
        {
            _scoreManager.IncreaseScore();
            GameEventDispatcher.inst.DispatchWith(GameEvent.onGotScore);

            if (player != null && player.thrower.Alive)
            {
                // Only a living player tower is moved. After a 1.3 s delay it eases 0.7 s to a new
                // random height, then 0.7 s to a new random X on its own side.
                Sequence seq = DOTween.Sequence();
                seq.Append(player.transform.DOMoveY(GetTowerRandomY(), 0.7f).SetEase(Ease.InOutSine).SetDelay(1.3f));
                seq.Append(player.transform.DOMoveX(GetPlayerRandomX(), 0.7f).SetEase(Ease.InOutSine));
            }
        }
    }

    public void ClearAll()
    {
        // Stopping coroutines cancels any pending EnableInput, NextLevel or ShowGameOver. Towers
        // are killed without animation, and every Bow under this transform is destroyed.
        StopAllCoroutines();
        _started = false;
        _bonusManager.enabled = false;
        controlJoystick.enabled = false;
        KillEnemies(false);

        _bonusManager.Clear();

        Bow[] bows = transform.GetComponentsInChildren<Bow>();
        foreach (Bow bow in bows)
        {
            Destroy(bow.gameObject);
        }
    }

    public void StartPlay()
    {
        // The best score is loaded from ScoreModule before the score manager is reset for the new
        // game.
        _scoreManager.bestScore.Value = SN.Module<ScoreModule>().GetBestScore();

        _started = true;
        _gameOver = false;
        _bonusManager = GetComponent<BonusManager>();
        _bonusManager.enabled = true;
        _bonusManager.Clear();
        _scoreManager.ResetForNewGame();

        if (GameSettings.rightHand)
        {
            _lastPlayerJoystickAngle = Mathf.PI;
        }
        else
        {
            _lastPlayerJoystickAngle = 0f;
        }
        // KillEnemies also kills the current player tower, so it must run before GeneratePlayer
        // replaces the player reference; otherwise the old tower would not be killed here.
        KillEnemies(true);
        GeneratePlayer();

        GenerateEnemies(false);

        // With startDelaySeconds 1, the player rises after 0.5 s, the single enemy after 0.75 s,
        // and the joystick turns on at 1 s.
        AnimatePlayers(startDelaySeconds * 0.5f, true);
        StartCoroutine(EnableInput(startDelaySeconds));

        AudioPlayer2D.PlaySound(startPlay);
    }

    private IEnumerator EnableInput(float delay)
    {
        yield return new WaitForSeconds(delay);
        controlJoystick.enabled = true;
    }

    private void GeneratePlayer()
    {
        player = Instantiate(towerPrefab.gameObject, Vector3.zero, Quaternion.identity, transform).GetComponent<Tower>();
        player.isPlayer = true;
        player.name = "Player";

        var playerX = GetPlayerRandomX();
        var y = GetTowerRandomY();

        player.SetPos(playerX, y);
    }

    public float GetTowerRandomY()
    {
        return CameraEx.Get.Bottom + RandomHelper.RangeFull(Tower.TOWER_MIN_HEIGHT, Tower.TOWER_MAX_HEIGHT);
    }

    private float GetEnemyTowerRandomX()
    {
        return GetRandomXBySide(!GameSettings.rightHand);
    }

    private float GetPlayerRandomX()
    {
        return GetRandomXBySide(GameSettings.rightHand);
    }

    /// <summary>
    /// Keeps a central gap of a quarter of the half-width plus the bounds offset. With center 0,
    /// half-width 8, offset 1 and right edge 8, the right range is 3..7 and the left is -7..-3.
    /// </summary>
    private float GetRandomXBySide(bool rightSide)
    {
        if (rightSide)
        {
            return RandomHelper.RangeFull(CameraEx.Get.PositionHorizontal + CameraEx.Get.HalfScreenWidth * 0.25f + Tower.WIDTH_BOUNDS_OFFSET, CameraEx.Get.Right - Tower.WIDTH_BOUNDS_OFFSET);
        }
        return RandomHelper.RangeFull(CameraEx.Get.Left + Tower.WIDTH_BOUNDS_OFFSET, CameraEx.Get.PositionHorizontal - CameraEx.Get.HalfScreenWidth * 0.25f - Tower.WIDTH_BOUNDS_OFFSET);
    }

    private void KillEnemies(bool withAnimation)
    {
        for (int i = 0; i < _enemies.Count; ++i)
        {
            _enemies[i].ImmediateKill(withAnimation);
        }
        if (player != null)
        {
            player.ImmediateKill(withAnimation);
        }
        _enemies.Clear();
    }

    private void GenerateEnemies(bool animate)
    {
        _enemies.Clear();

        // One enemy per wave; raising count adds more, each placed independently on the enemy
        // side.
        int count = 1;

        for (int i = 0; i < count; ++i)
        {
            AddNewEnemy();
        }

        if (animate)
            AnimatePlayers(0.6f, false);

        _newEnemiesGenerated = false;
    }

    private IEnumerator NextLevel()
    {
        yield return new WaitForSeconds(waitForNextLevelSeconds);

		// Rechecks after the wait, since the round may have ended or been cleared in the meantime.
		if (_started && player.thrower.Alive)
        	GenerateEnemies(true);
    }

    private void AddNewEnemy()
    {
        var enemy = Instantiate(towerPrefab.gameObject, Vector3.zero, Quaternion.identity, transform).GetComponent<Tower>();
        enemy.gameObject.AddComponent<AiController>();
        enemy.isPlayer = false;

        var enemyX = GetEnemyTowerRandomX();
        var y = GetTowerRandomY();

        enemy.SetPos(enemyX, y);

        _enemies.Add(enemy);
    }

    private bool IsAllEnemiesDead()
    {
        for (int i = 0; i < _enemies.Count; ++i)
        {
            if (_enemies[i].thrower.Alive)
                return false;
        }
        return true;
    }

    private void AnimatePlayers(float delay, bool animatePlayer)
    {
        float From = CameraEx.Get.Bottom - 1f;
        float AnimationDuration = 0.4f;
        //player
        if (animatePlayer)
        {
            // From() tweens from one unit below the camera bottom up to the tower's current
            // position.
            player.transform.DOMoveY(From, AnimationDuration).From().SetEase(Ease.OutCirc).SetDelay(delay);
        }
        //enemies
        for (int i = 0; i < _enemies.Count; ++i)
        {
            // The delay grows before each enemy's tween, so the first enemy starts 0.25 s after
            // the player.
            delay += 0.25f;
            _enemies[i].transform.DOMoveY(From, AnimationDuration).From().SetEase(Ease.OutCirc).SetDelay(delay);
        }
    }

    private void Update()
    {
        if (!_started)
            return;

        if (controlJoystick.Activated)
        {
            player.thrower.StartAiming();
        }

        if (controlJoystick.Deactivated)
        {
            // A release only throws when the stick was past 0.1 distance; aiming ends either way.
            if (controlJoystick.DistanceValue > 0.1f)
            {
                player.thrower.Throw();
            }

            player.thrower.FinishAiming();
        }

        if (controlJoystick.Active)
        {
            // Negating the axis points the throw opposite the drag, and the angle is converted to
            // radians. A centered stick keeps the previous angle.
            float angle = Vector2Utils.Angle(-controlJoystick.Axis) * Mathf.Deg2Rad;

            if (controlJoystick.Axis.Equals(Vector2.zero))
            {
                angle = _lastPlayerJoystickAngle;
            }

            _lastPlayerJoystickAngle = angle;

            float distance = controlJoystick.DistanceValue;
            player.thrower.SetViewAngle(angle, distance);
        }

        if (IsAllEnemiesDead() && !_newEnemiesGenerated)
        {
            _newEnemiesGenerated = true;
            StartCoroutine(NextLevel());
        }
    }

    public ScoreManager ScoresManager
    {
        get { return _scoreManager; }
    }
}
