/*
 * Plays rounds with the joystick and watches towers, spears, score, sounds and particle counts.
 * Aiming goes through GameHost.ThrowAt or raw Throw drags from the screen centre (960, 540). The
 * power is the drag length over 150 pixels, and the aim points opposite the drag. Tests cover the
 * start delay, aiming and cancelling, the launch on the animation event, body hits, headshots and
 * kills, the next wave, enemy fire, the health bonus, and spears that land in the ground.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A round played from the main menu's Play with the joystick, on the start's scene and a seeded Random.
/// </summary>
public class RoundTests
{
    /// <summary>
    /// First is used rather than Single because, after a kill, the dying enemy and the next one can
    /// both exist.
    /// </summary>
    static Tower Enemy { get { return UnityEngine.Object.FindObjectsOfType<Tower>().First(t => !t.isPlayer); } }

    static bool Playing(string clip)
    {
        // Sources with no clip are skipped, so a silent source cannot throw.
        return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.clip != null && s.clip.name == clip && s.isPlaying);
    }

    [Fact]
    public void StartPlayPlacesTheTowersBySideAndEnablesTheJoystickAfterTheDelay()
    {
        // The best score is set before the game reads it, and ScoresManager shows the 7.
        GameHost.Boot(configure: () => PlayerPrefs.SetInt("best_score", 7));
        TestHost.Run("click Canvas/MainMenu/Play");
        var game = GameManager.main;
        var joystick = game.controlJoystick;

        Assert.Equal(7, game.ScoresManager.bestScore.Value);
        // The default right-handed setup puts the player on the right of centre and the enemy on
        // the left.
        Assert.True(game.player.transform.position.x > 0);
        Assert.True(Enemy.transform.position.x < 0);
        Assert.True(Playing("start_play"));
        // The joystick is still off at 0.3 s and on by 1.1 s. Meanwhile the player tower is still
        // rising.
        Host.Wait(0.3f);
        Assert.False(joystick.enabled);
        float rising = game.player.transform.position.y;
        Host.Wait(0.8f);
        Assert.True(joystick.enabled);
        Assert.True(game.player.transform.position.y > rising);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AimingShowsThePowerBarTurnsTheViewOppositeTheDragAndACentreReleaseCancels()
    {
        GameHost.Boot();
        GameHost.Play();
        var thrower = GameManager.main.player.thrower;
        string zone = GameHost.Touch;

        TestHost.Run($"down {zone} 960 540");
        Assert.True(thrower.powerBar.gameObject.activeSelf);
        // The drag (75, -43) from centre points at about -29.8°, so the view turns opposite, to
        // about 150°. Its length is √7474 ≈ 86.45 pixels, and 86.45 / 150 ≈ 0.577 gives the power.
        TestHost.Run($"drag {zone} 1035 497");
        Assert.Equal(150, thrower.ViewAngle * Mathf.Rad2Deg, 0);
        Assert.Equal(0.577f, thrower.powerBar.Value, 2);
        // Dragging up and left would aim behind the thrower: the view stops at its nearer limit.
        TestHost.Run($"drag {zone} 860 640");
        // The direction opposite the drag (-100, +100) would be 315°, but the view is held at
        // 240°.
        Assert.Equal(240, thrower.ViewAngle * Mathf.Rad2Deg, 0);

        // Letting go 5 pixels from centre cancels the throw: no throw trigger fires, the spear
        // stays attached and the power bar hides.
        TestHost.Run($"drag {zone} 965 540", $"up {zone} 965 540");
        Host.Wait(0.5f);
        Assert.DoesNotContain("throw", thrower.GetComponent<Animator>().Triggers);
        Assert.NotNull(thrower.javelinAttachPoint.GetComponentInChildren<Bow>());
        Assert.False(thrower.powerBar.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheReleaseThrowsOnTheAnimationEventAtTheAimedAngleAndPowerThenANewSpearAppears()
    {
        GameHost.Boot();
        GameHost.Play();
        var thrower = GameManager.main.player.thrower;
        var spear = thrower.javelinAttachPoint.GetComponentInChildren<Bow>();

        GameHost.Throw(960, 540, 75, -43);
        Assert.Contains("throw", thrower.GetComponent<Animator>().Triggers);
        // The release only fires the throw trigger. The spear stays on the attach point until the
        // animation event launches it.
        Assert.Same(thrower.javelinAttachPoint, spear.transform.parent);
        Host.Wait(0.25f);
        var velocity = spear.GetComponent<Rigidbody>().velocity;
        // On launch the spear is moved under GameManager's transform.
        Assert.Same(GameManager.main.transform, spear.transform.parent);
        // Launched at 150 degrees with the dragged power; gravity has only changed the vertical part since.
        float speed = Mathf.Lerp(Consts.MIN_THROW_POWER, Consts.MAX_THROW_POWER, 0.577f);
        Assert.Equal(speed * Mathf.Cos(150 * Mathf.Deg2Rad), velocity.x, 1);
        // sin 150° is 0.5, so the launch's vertical speed is 0.5 × speed. The lower bound allows
        // at most 0.1 s of gravity at 9.81 since launch.
        Assert.InRange(velocity.y, 0.5f * speed - 0.1f * 9.81f, 0.5f * speed);
        Host.Wait(0.1f);
        // The spear turns along its velocity as it falls.
        velocity = spear.GetComponent<Rigidbody>().velocity;
        // The spear's angle must be within 2° of its velocity's direction.
        Assert.InRange(Mathf.DeltaAngle(Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg, spear.transform.eulerAngles.z), -2, 2);
        // The attach point is empty at 0.35 s and holds a fresh spear by 0.5 s.
        Assert.Null(thrower.javelinAttachPoint.GetComponentInChildren<Bow>());
        Host.Wait(0.15f);
        Assert.NotNull(thrower.javelinAttachPoint.GetComponentInChildren<Bow>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TwoBodyHitsKillTheEnemyWhichFallsFadesAndSinksAndTheScoreRises()
    {
        GameHost.Boot();
        GameHost.Play();
        var enemy = Enemy;
        var body = enemy.thrower.body;

        GameHost.ThrowAt(body.position, 150 * Mathf.Deg2Rad);
        GameHost.WaitUntil(() => enemy.Hp < 100, 2);
        Host.Wait(0.3f);
        // One body hit halves the health, so the bar reads 0.5.
        Assert.Equal(0.5f, enemy.hpBar.Value, 2);
        Assert.Equal(1, ParticleFx.inst.blood.PlayCount);
        // The spear sticks through a single hinge joint tied to the enemy's body rigidbody.
        var stuck = UnityEngine.Object.FindObjectsOfType<HingeJoint>().Single();
        Assert.Equal(body, stuck.connectedBody);

        GameHost.ThrowAt(body.position, 150 * Mathf.Deg2Rad);
        GameHost.WaitUntil(() => !enemy.thrower.Alive, 2);
        Assert.Equal(1, GameManager.main.ScoresManager.score.Value);
        Assert.Equal(1, ParticleFx.inst.death.PlayCount);
        // At death the body is made non-kinematic and the animator is stopped, leaving the body to
        // physics.
        Assert.False(body.isKinematic);
        Assert.False(enemy.thrower.GetComponent<Animator>().enabled);
        Host.Wait(0.1f);
        Assert.Equal("1", Host.Find("Canvas/Hud/Score").GetComponent<TMPro.TextMeshProUGUI>().text);
        // The score text is scaled above 1 just after the score rises.
        Assert.True(Host.Find("Canvas/Hud/Score").transform.localScale.x > 1);

        float playerX = GameManager.main.player.transform.position.x;
        // By 2.7 s after the kill the thrower is destroyed and the player tower has moved. By 3.7
        // s the enemy tower is gone too.
        Host.Wait(2.6f);
        Assert.True(enemy.thrower == null);
        Assert.NotEqual(playerX, GameManager.main.player.transform.position.x);
        Host.Wait(1);
        Assert.True(enemy == null);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AHeadshotKillsWithParticlesVibrationAndItsSoundALittleLater()
    {
        GameHost.Boot();
        GameHost.Play();
        var enemy = Enemy;

        GameHost.ThrowAt(enemy.thrower.head.position, 150 * Mathf.Deg2Rad);
        GameHost.WaitUntil(() => !enemy.thrower.Alive, 2);
        Assert.Equal(1, ParticleFx.inst.headshot.PlayCount);
        Assert.Contains("[Vibration] ImpactHeavy", Host.Output);
        // The headshot sound is not playing at the kill and is playing 0.2 s later.
        Assert.False(Playing("headshot"));
        Host.Wait(0.2f);
        Assert.True(Playing("headshot"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheNextWaveRisesAfterTheLastEnemyDies()
    {
        GameHost.Boot();
        GameHost.Play();
        var enemy = Enemy;

        GameHost.ThrowAt(enemy.thrower.head.position, 150 * Mathf.Deg2Rad);
        GameHost.WaitUntil(() => !enemy.thrower.Alive, 2);
        Host.Wait(1.6f);
        // At 1.6 s after the kill there is exactly one AI controller. By 1.9 s a new enemy tower
        // stands left of centre and is rising.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AiController>());
        Host.Wait(0.3f);
        var next = UnityEngine.Object.FindObjectsOfType<Tower>().Single(t => !t.isPlayer && t != enemy);
        Assert.True(next.transform.position.x < 0);
        float rising = next.transform.position.y;
        Host.Wait(1);
        Assert.True(next.transform.position.y > rising);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheEnemyAimsAtThePlayerAndHurtsItsTower()
    {
        GameHost.Boot();
        GameHost.Play();
        var player = GameManager.main.player;

        // No input is given, so only the enemy can lower the player's health within the 20
        // seconds.
        GameHost.WaitUntil(() => player.Hp < 100, 20);
        Assert.Contains("[Vibration] ImpactLight", Host.Output);
        Assert.Contains("throw", Enemy.thrower.GetComponent<Animator>().Triggers);
        Host.Wait(0.3f);
        // The health bar shows Hp over 100.
        Assert.Equal(player.Hp / 100, player.hpBar.Value, 2);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ASpearThroughTheHpBonusRestoresItsThrowersTower()
    {
        GameHost.Boot();
        GameHost.Play();
        var player = GameManager.main.player;

        // The test waits until the player is hurt and a bonus exists, so that restoring full
        // health is measurable.
        GameHost.WaitUntil(() => player.Hp < 100 && UnityEngine.Object.FindObjectOfType<HpBonus>() != null, 20);
        var bonus = UnityEngine.Object.FindObjectOfType<HpBonus>();
        // At 200° the spear leaves down and to the left, and ThrowAt solves for the speed toward
        // the bonus. The bonus is destroyed when hit.
        GameHost.ThrowAt(bonus.transform.position, 200 * Mathf.Deg2Rad);
        GameHost.WaitUntil(() => bonus == null, 2);
        Assert.Equal(100, player.Hp);
        Assert.Equal(1, ParticleFx.inst.heal.PlayCount);
        Assert.True(Playing("heal"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ASpearInTheGroundRaisesDebrisAndDisappearsAfterItsAliveTime()
    {
        GameHost.Boot();
        GameHost.Play();
        var spear = GameManager.main.player.thrower.javelinAttachPoint.GetComponentInChildren<Bow>();

        // The target point below and left, with a 220° launch, puts the spear into the ground.
        GameHost.ThrowAt(new Vector3(1, -3.1f), 220 * Mathf.Deg2Rad);
        GameHost.WaitUntil(() => ParticleFx.inst.debris.PlayCount == 1, 2);
        // The spear outlives 2.9 s after the debris burst but is gone by 3.4 s, which brackets its
        // alive time.
        Host.Wait(2.9f);
        Assert.True(spear != null);
        Host.Wait(0.5f);
        Assert.True(spear == null);
        Assert.Empty(Host.Exceptions);
    }
}
