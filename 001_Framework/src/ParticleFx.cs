/*
 * Keeps one instance of each effect's particle system and replays it at a requested point. Each
 * Add method moves that shared system; the blood and debris variants also rotate it about z by the
 * given angle in degrees.
 */
using UnityEngine;

public class ParticleFx : MonoBehaviour
{
    private static ParticleFx _instance;
    /// <summary>
    /// Set in Awake, so it is null before any ParticleFx has awoken and points to the last one that
    /// did.
    /// </summary>
    public static ParticleFx inst
    {
        get { return _instance; }
    }

    public ParticleSystem blood;
    public ParticleSystem debris;
    public ParticleSystem death;
    public ParticleSystem gotHp;
    public ParticleSystem heal;
    public ParticleSystem headshot;

    void Awake()
    {
        _instance = this;
    }

    public void AddBloodParticles(Vector3 point, float angle)
    {
        blood.transform.position = point;
        blood.transform.eulerAngles = new Vector3(0, 0, angle);
        blood.Play();
    }

    public void AddDebrisParticles(Vector3 point, float angle)
    {
        debris.transform.position = point;
        debris.transform.eulerAngles = new Vector3(0, 0, angle);
        debris.Play();
    }

    public void AddDeathParticles(Vector3 point)
    {
        death.transform.position = point;
        death.Play();
    }
    public void AddGotHpParticles(Vector3 point)
    {
        gotHp.transform.position = point;
        gotHp.Play();
    }
    public void AddHealParticles(Vector3 point)
    {
        heal.transform.position = point;
        heal.Play();
    }
    public void AddHeadshotParticles(Vector3 point)
    {
        headshot.transform.position = point;
        headshot.Play();
    }


}
