/*
 * Drives a computer-controlled thrower by alternating two schedules: a random wait, then an aiming
 * pass. The aiming pass picks a ballistic solution toward the player, eases the throw power up,
 * throws and pauses one second. SelectNewSchedule flips between the two using _justAiming.
 * GenerateConditions rescales wait times and aim spread from the current score and flags death,
 * which is listed as an aiming interrupt.
 */
using Framework.AI.ValveAI;
using Framework.Math;
using Framework.Utils;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public class AiController : ConditionalAiController
{
    private const int CONDITION_GOT_HIT = 1;
    private const int CONDITION_DEAD = 2;

    private Schedule _waitSchedule;
    private Schedule _aimingSchedule;

    private Thrower _bot;

    /// <summary>
    /// Each pair is {easy, hard}: GenerateConditions lerps from index 0 to index 1 as difficulty
    /// rises from 0 to 1.
    /// </summary>
    private readonly float[] SHOOT_SPREADING = { 1.7f, 0.75f };
    private readonly float[] MIN_DIFFICULTY_WAITING = { 0.8f, 0.47f};
    private readonly float[] MAX_DIFFICULTY_WAITING = {1.6f, 0.7f};

    private float _calculatedAngle;
    private float _velocity;
    private float _throwPower;
    private float _startThrowPower;

    private bool _justAiming = true;
    private float _waitingTimer;
    
    private float _currentMinWaitingTime;
    private float _currentMaxWaitingTime;
    private float _currentShootSpreading;

    private void Awake()
    {
        _bot = GetComponentInChildren<Thrower>();
    }

    /// <summary>
    /// Aiming runs its tasks in order: prepare, aim, release the aim, then the post-throw pause.
    /// Getting hit interrupts both schedules, while death interrupts only aiming.
    /// </summary>
    void Start()
    {
        _waitSchedule = new Schedule("waiting");
        _waitSchedule.AddStartTask(TaskPrepareWaiting);
        _waitSchedule.AddTask(TaskWaiting);
        _waitSchedule.AddInterrupt(CONDITION_GOT_HIT);

        _aimingSchedule = new Schedule("aiming");
        _aimingSchedule.AddStartTask(TaskPrepareAiming);
        _aimingSchedule.AddTask(TaskAiming);
        _aimingSchedule.AddTask(TaskFinishAiming);
        _aimingSchedule.AddTask(TaskWaitAfterThrow);
        _aimingSchedule.AddInterrupt(CONDITION_GOT_HIT);
        _aimingSchedule.AddInterrupt(CONDITION_DEAD);
        ActivateSchedule(_waitSchedule);
    }

    /// <summary>
    /// Aiming starts only when both throwers are alive. Otherwise nothing is activated and
    /// _justAiming stays false, so the next call tries aiming again.
    /// </summary>
    public override void SelectNewSchedule()
    {
        if (_justAiming)
        {
            _justAiming = false;
            ActivateSchedule(_waitSchedule);
        }
        else
	    {
	        if (GameManager.main.player.thrower.Alive && _bot.Alive)
	        {
	            _justAiming = true;
	            ActivateSchedule(_aimingSchedule);
	        }
	    }
    }

    void TaskPrepareWaiting()
    {
        _waitingTimer = RandomHelper.RangeFull(_currentMinWaitingTime, _currentMaxWaitingTime);
    }

    bool TaskWaiting()
    {
        _waitingTimer -= Time.deltaTime;
        if (_waitingTimer <= 0)
        {
            return true;
        }

        return false;
    }

    void TaskPrepareAiming()
    {
        // This random speed is overwritten below whenever a ballistic solution exists.
        _velocity = RandomHelper.RangeFull(Consts.MIN_THROW_POWER, Consts.MAX_THROW_POWER);

        Vector3 target = GameManager.main.player.thrower.body.transform.position + RandomHelper.Direction3(_currentShootSpreading);

        var pairs = Balistic.CalculateAnglesList(_bot.head.position, target, Consts.MIN_THROW_POWER, Consts.MAX_THROW_POWER, Physics.gravity.y, 0.5f);

        if (pairs.Count > 0)
        {
            // Picks a random solution and rerolls up to 10 times while the bot rejects its angle;
            // if every try fails, the last pick is kept.
            var p = pairs[RandomHelper.Int(pairs.Count)];

            for (int i = 10; !_bot.IsValidRotationAngle(p.angle) && i > 0; --i)
            {
                p = pairs[RandomHelper.Int(pairs.Count)];
            }

            _velocity = p.velocity;
            _calculatedAngle = p.angle;

            _startThrowPower = 0;
            // Normalizes speed to 0..1 over the throw range: a speed of 9.5 gives (9.5 - 4) / (15
            // - 4) = 0.5.
            _throwPower = (_velocity - Consts.MIN_THROW_POWER) / (Consts.MAX_THROW_POWER - Consts.MIN_THROW_POWER);

            _bot.StartAiming();
            _bot.SetViewAngle(0f, 0f);
        }
        else
        {
            // With no solution for this target, the aiming schedule stops without a throw.
            _currentSchedule.Stop();
        }
    }

    bool TaskAiming()
    {
        float angle = _bot.ViewAngle;
	    float result = GeomUtils.DifferenceBetweenAngles(_calculatedAngle, angle);

		// Power closes 8% of the remaining gap each frame. From 0 toward 0.5 the gap is 0.5 ×
		// 0.92^n, which drops under the 0.01 threshold after about 47 frames.
		_startThrowPower += (_throwPower - _startThrowPower) * 0.08f;

        angle += result*0.02f;
		_bot.SetViewAngle(_calculatedAngle, _startThrowPower);

        if (GeomUtils.DifferenceBetweenAngles(angle, _calculatedAngle) <= 0.01f && Mathf.Abs(_startThrowPower - _throwPower) <= 0.01f)
		{
			_bot.Throw();
			// This one-second pause is consumed by TaskWaitAfterThrow, which runs after
			// TaskFinishAiming.
			_waitingTimer = 1;
			return true;
		}
		return false;
	}

    bool TaskWaitAfterThrow()
    {
        _waitingTimer -= Time.deltaTime;

        if (_waitingTimer <= 0)
        {
            return true;
        }

        return false;
    }

    bool TaskFinishAiming()
    {
        _bot.FinishAiming();
        return true;
    }

    public override void GenerateConditions()
    {
        // Difficulty reaches 1 at a score of 12. At score 6 (0.5), waits fall to 0.635–1.15 s and
        // spread to 1.225.
        float difficulty = Mathf.Clamp01(GameManager.main.ScoresManager.score.Value/12f);
        _currentMinWaitingTime = Mathf.Lerp(MIN_DIFFICULTY_WAITING[0], MIN_DIFFICULTY_WAITING[1], difficulty);
        _currentMaxWaitingTime = Mathf.Lerp(MAX_DIFFICULTY_WAITING[0], MAX_DIFFICULTY_WAITING[1], difficulty);
        _currentShootSpreading = Mathf.Lerp(SHOOT_SPREADING[0], SHOOT_SPREADING[1], difficulty);

        if (!_bot.Alive)
        {
            _conditions.Add(CONDITION_DEAD);
        }
    }

    void Update()
    {
        // GameManager.OnGameOver sets gameOver on enemy throwers, which stops the AI from then on.
        if (GameManager.main.player.thrower != null && GameManager.main.player.thrower.Alive && !_bot.gameOver)
        {
            UpdateAI();
        }
    }
    
    void OnDrawGizmos()
    {
        if(_bot == null || !_bot.Alive)
            return;
        
        if (_currentSchedule == _aimingSchedule)
        {
            Gizmos.color = new Color(255/255f, 225/255f, 0/255f); //FFE100FF
            Vector3 rotationVector = Vector2Utils.FromPolar(_calculatedAngle, 1);
            Gizmos.DrawLine(_bot.transform.position, _bot.transform.position + rotationVector);
        }
    }
}
