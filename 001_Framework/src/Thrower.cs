/*
 * Controls one spear thrower: aiming, throwing, hit reactions and death. A caller runs StartAiming
 * and then SetViewAngle, which clamps the aim into the view range, sets throw power and moves the
 * view IK target. Throw only starts the animation. The AnimEventThrow event releases the held Bow
 * with the last clamped angle and power, and a new one appears 0.2 s later. OnGotDamage passes
 * damage to the owning Tower and nudges the IK target by a decaying hit force. Kill ragdolls the
 * body, and 2 s later FadeOut fades and destroys it, setting FinnalyDestroyed, which Tower polls.
 */
using System.Collections;
using Anima2D;
using DG.Tweening;
using Framework.Audio;
using Framework.Math;
using Framework.Mobile;
using UnityEngine;

public class Thrower: MonoBehaviour
{
    public GameObject javelinPrefab;
    public Transform javelinAttachPoint;
    public Transform middlePoint;
    public Transform bottomPoint;

    public IkCCD2D viewIk;
    public Bone2D hip2;

    public PowerBar powerBar;

    public Tower tower;
        
    [Space(10)]
    public Rigidbody head;
    public Rigidbody body;

    public Rigidbody lefthandT;
    public Rigidbody leftHandB;
    public Rigidbody rightHandB;
    public Rigidbody rightHandT;
    public Rigidbody leftLegB;
    public Rigidbody leftLegT;
    public Rigidbody rightLegB;
    public Rigidbody rightLegT;

    [Space(10)]
    public SequenceAudioEvent hurtSound;
    public SequenceAudioEvent swooshSound;
    public AudioClip headshotSound;

    private bool _fadingOut = false;
    /// <summary>
    /// Set just before the object is destroyed; Tower.Update polls it to sink the tower.
    /// </summary>
    private bool _finnalyDestroyed = false;
    public bool gameOver;

    private float _lastViewAngle;
    private float _throwPower;
    private bool _aiming;

    private Animator _animator;

    private Bow _javelinToThrow;

    /// <summary>
    /// Compared with the GameObject name of the hit collider's attached rigidbody. A name not
    /// listed falls to the generic body-hit branch.
    /// </summary>
    private string[] _legsNames = {"left_leg_t", "left_leg_b", "right_leg_b", "right_leg_t"};
    private string[] _handsNames = {"left_hand_t", "left_hand_b", "right_hand_t", "right_hand_b"};

    /// <summary>
    /// Rest position of the view IK target in its parent's space. SetViewAngle replaces it, and
    /// Update adds _hitForce on top.
    /// </summary>
    private Vector3 _viewIkLocalPosition;

    private Vector3 _hitForce;
    private float _hitForceDamping = 5f;
    /// <summary>
    /// Hand hits use 0.04 and other hits 0.06, so a hit velocity of 10 along x offsets the IK
    /// target by 0.4 or 0.6.
    /// </summary>
    private float _hitForceMultiplier = 0.06f;
    private float _hitHandForceMultiplier = 0.04f;

    public float ViewAngle
    {
        get
        {
            // Returns 0 once hip2 is gone, as after MakeRagdolled destroys the Bone2D components.
            if (hip2 == null)
            {
                return 0f;
            }

            Vector3 begin = hip2.transform.position;
            Vector3 end = hip2.endPosition;
            // The sign of the quarter turn follows facing. A thrower turned 180° about Y by
            // Tower.Start has a positive quaternion y and gets -π/2; others get +π/2.
            return Vector2Utils.Angle(end - begin) * Mathf.Deg2Rad + 
                          (transform.localRotation.y > 0 ? -Mathf.PI * 0.5f : Mathf.PI * 0.5f);
        }
    }

    private void Awake()
    {
        _animator = GetComponent<Animator>();

        foreach (Rigidbody b in GetComponentsInChildren<Rigidbody>())
        {
            b.collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
        
        MakeNewJavelin();
    }

    private void Start()
    {
        _viewIkLocalPosition = viewIk.transform.localPosition;
    }

    private bool _alive = true;
    private bool _readyToThrow = true;

    public float minViewAngle = 30.0f;
    public float maxViewAngle = 150.0f;

    public bool Alive
    {
        get { return _alive; }
    }

    public bool FinnalyDestroyed
    {
        get { return _finnalyDestroyed; }
    }

    /// <summary>
    /// Damage always reaches the tower first, even for limbs with no reaction; leg hits only
    /// animate, hand and other hits also push the view target along the hit velocity.
    /// </summary>
    public void OnGotDamage(Vector3 point, Vector3 hitVelocity, RagdollPart damagedPart, Collider collider)
    {
        // If this brings the tower to 0, Tower.Hit calls Kill before the reactions below run, so
        // the animator is already disabled.
        tower.Hit(damagedPart.hitPoints);

        if (IndexOf(_legsNames, collider.attachedRigidbody.gameObject.name) != -1)
        {
            _animator.SetTrigger("hit_leg");
        }
        else if (IndexOf(_handsNames, collider.attachedRigidbody.gameObject.name) != -1)
        {
            _hitForce = hitVelocity * _hitHandForceMultiplier;
            _animator.SetTrigger("hit_hand");
        }
        else
        {
            _hitForce = hitVelocity * _hitForceMultiplier;
        }
        
        // A headshot means the damaged part is the head rigidbody's object. The heavy vibration
        // fires only when this thrower's tower is not the player's.
        if (damagedPart.gameObject == head.gameObject)
        {
            ParticleFx.inst.AddHeadshotParticles(head.position);
            StartCoroutine(PlayHeadShotSound());
            if (!tower.isPlayer)
            {
                VibrationManager.Get.Vibrate(VibrationType.ImpactHeavy);
            }
        }
    }

    private IEnumerator PlayHeadShotSound()
    {
        yield return new WaitForSeconds(0.2f);
        AudioPlayer2D.PlaySound(headshotSound);
    }

    private int IndexOf(string[] array, string value)
    {
        for (int a = 0; a < array.Length; a ++)
        {
            if (array[a] == value)
            {
                return a;
            }
        }

        return -1;
    }

    public void Kill()
    {
        // Guard so the sound, particles, ragdoll and fade start only once.
        if (_alive)
        {
            hurtSound.Play();
            ParticleFx.inst.AddDeathParticles(head.transform.position);
            _alive = false;
            MakeRagdolled();
            FinishAiming();

            StartCoroutine(FadeOutDelayed());
        }
    }

    private IEnumerator FadeOutDelayed()
    {
        yield return new WaitForSeconds(2);
        FadeOut();
    }

    public void StartAiming()
    {
        _aiming = true;
        powerBar.gameObject.SetActive(true);
        powerBar.Value = 0;
        powerBar.FadeIn();
    }

    public void FinishAiming()
    {
        _aiming = false;
        if (powerBar.gameObject.activeSelf)
        {
            powerBar.FadeOut();
        }
    }

    private void MakeRagdolled()
    {
        foreach(Rigidbody b in GetComponentsInChildren<Rigidbody>())
        {
            b.isKinematic = false;
        }

        // A javelin still held falls with the body and is released here, so AnimEventThrow finds
        // nothing to throw.
        if (_javelinToThrow != null)
        {
            _javelinToThrow.EnablePhysics();
            _javelinToThrow = null;
        }
        
        // The animator is turned off and the IK and bone components are destroyed so they stop
        // posing the limbs. After this, hip2 reads null.
        _animator.enabled = false;

        foreach (Ik2D ik in GetComponentsInChildren<Ik2D>())
        {
            Destroy(ik);
        }

        foreach (Bone2D bone in GetComponentsInChildren<Bone2D>())
        {
            Destroy(bone);
        }
    }

    public void IgnoreCollisionWith(Collider collider)
    {
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            Physics.IgnoreCollision(c, collider);
        }
    }

    private void MakeNewJavelin()
    {
        // Skipped while a javelin is held or after death, so a dead thrower never gets a new one.
        if (_javelinToThrow == null && _alive)
        {
            // Parented to the attach point so it follows the hand until AnimEventThrow moves it
            // under GameManager.main.
            _javelinToThrow = Instantiate(javelinPrefab, javelinAttachPoint.position, javelinAttachPoint.rotation,
                javelinAttachPoint).GetComponent<Bow>();
            
            var javelinColliders = _javelinToThrow.GetComponents<Collider>();
            
            foreach (var javelinCollider in javelinColliders)
            {
                IgnoreCollisionWith(javelinCollider);
            }
            
            _javelinToThrow.Show();
        }
    }

    private void FixedUpdate()
    {
        // At a 0.02 s fixed step the factor is 1 - 5 × 0.02 = 0.9, so an offset of 0.4 becomes
        // 0.36 after one step.
        _hitForce *= 1 - _hitForceDamping * Time.fixedDeltaTime;
    }

    private void Update()
    {
        if (viewIk)
        {
            viewIk.transform.localPosition = _viewIkLocalPosition + _hitForce;
        }
    }

    public void Throw()
    {
        // Only starts the animation; the javelin leaves in AnimEventThrow. Further calls do
        // nothing until MakeReadyToThrow runs.
        if (_readyToThrow && _alive)
        {
            _animator.SetTrigger("throw");
            _readyToThrow = false;
        }
    }

    public void SetViewAngle(float a, float powerCoeff)
    {
        if (!_alive || !_aiming)
        {
            return;
        }

        // Mathf.Lerp clamps powerCoeff to 0..1 for the power, while the bar receives the raw
        // value.
        _throwPower = Mathf.Lerp(Consts.MIN_THROW_POWER, Consts.MAX_THROW_POWER, powerCoeff);
        powerBar.Value = powerCoeff;

        // Removes the facing quarter turn that AnimEventThrow adds back. An unturned thrower
        // aiming at π stores π/2, which lies inside the default 30°–150° range.
        a -= Mathf.PI * (transform.localRotation.y > 0 ? -0.5f : 0.5f);
                
        float minAngleRad = minViewAngle * Mathf.Deg2Rad;
        float maxAngleRad = maxViewAngle * Mathf.Deg2Rad;

        // The midpoint only matters when the angle is beyond both bounds, where it decides which
        // bound the angle snaps to.
        float midAngle = GeomUtils.AngleFrom0ToPi(minAngleRad + GeomUtils.DifferenceBetweenAngles(maxAngleRad, minAngleRad) * 0.5f);

        float fromDown = GeomUtils.DifferenceBetweenAngles(a, minAngleRad);
        float fromUp = GeomUtils.DifferenceBetweenAngles(maxAngleRad, a);
        float fromMid =  GeomUtils.DifferenceBetweenAngles(midAngle, a);
        
        if ((fromDown < 0) && (fromUp < 0)) {
            if (fromMid > 0) {
                a = minAngleRad;
            } else {
                a = maxAngleRad;
            }
        }else if (fromDown < 0)
        {
            a = minAngleRad;
        } else if (fromUp < 0) {
            a = maxAngleRad;
        }

        _lastViewAngle = a;

        Vector3 direction = new Vector3(Mathf.Cos(a) * 2,
            Mathf.Sin(a) * 2);

        // The target sits 2 units from the thrower along the clamped angle. It is converted into
        // the IK parent's space because Update writes localPosition.
        _viewIkLocalPosition = viewIk.transform.parent.InverseTransformPoint(transform.position + direction);
    }

    public void FadeOut()
    {
        // Repeat calls are ignored, so only one fade and destroy is started.
        if (_fadingOut)
        {
            return;
        }

        _fadingOut = true;
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();

        foreach (SpriteRenderer renderer in renderers)
        {
            renderer.DOFade(0.0f, 0.5f);
        }

        StartCoroutine(DelayedDestroy(0.5f));
    }

    private IEnumerator DelayedDestroy(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        _finnalyDestroyed = true;
        Destroy(gameObject);
    }

    // called from anim event
    [Beebyte.Obfuscator.SkipRename]
    private void AnimEventThrow()
    {
        if (_javelinToThrow != null)
        {
            // Moved out of the hand to GameManager.main so the flight no longer follows the
            // thrower.
            _javelinToThrow.transform.parent = GameManager.main.transform;
            // Adds back the quarter turn that SetViewAngle removed: the stored π/2 becomes π for
            // an unturned thrower.
            float facingOffset = Mathf.PI * (transform.localRotation.y > 0 ? -0.5f : 0.5f);

            _javelinToThrow.owner = this;
            _javelinToThrow.Throw(_lastViewAngle + facingOffset, _throwPower);
            _javelinToThrow = null;
            swooshSound.Play();
            StartCoroutine(MakeReadyToThrow());
        }
    }

    private IEnumerator MakeReadyToThrow()
    {
        yield return new WaitForSeconds(0.2f);

        MakeNewJavelin();
        _readyToThrow = true;
    }

    public bool IsValidRotationAngle(float angleRad)
    {
        float angle = angleRad * Mathf.Rad2Deg;
        // Works in degrees. A turned thrower subtracts 180, and the bounds shift by -90, so the
        // defaults compare against -60 and 60; the result is true only when both differences are
        // negative.
        angle -= transform.localRotation.y > 0 ? 180 : 0;
        float fromDown = GeomUtils.DifferenceBetweenAnglesDeg(angle, minViewAngle - 90);
        float fromUp = GeomUtils.DifferenceBetweenAnglesDeg(maxViewAngle - 90, angle);
        
        if ((fromDown < 0) && (fromUp < 0)) {
            return true;
        }
        
        return false;
    }

    private void OnDrawGizmos()
    {
        if (!Alive)
        {
            return;
        }
        
        if (IsValidRotationAngle(ViewAngle))
        {
            Gizmos.color = Color.green;
        }
        else
        {
            Gizmos.color = Color.red;
        }
        
        Vector3 dir = Vector2Utils.FromPolar(ViewAngle, 1f);
        Gizmos.DrawLine(transform.position, transform.position + dir);
        
        Gizmos.color = new Color(0.43f, 0.59f, 0.97f);
        Vector3 dirMinAngle = Vector2Utils.FromPolar(minViewAngle * Mathf.Deg2Rad + Mathf.PI * 0.5f, 1f);
        Vector3 dirMaxAngle = Vector2Utils.FromPolar(maxViewAngle * Mathf.Deg2Rad + Mathf.PI * 0.5f, 1f);
        Gizmos.DrawLine(transform.position, transform.position + dirMinAngle);
        Gizmos.DrawLine(transform.position, transform.position + dirMaxAngle);
    }
}
