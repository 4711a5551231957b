/*
 * Score display that stays hidden until the game-started event, shows the current score at that
 * point, and hides again on game finished. The start and finish listeners live from Awake to
 * OnDestroy. The score listener is added in OnEnable and removed in OnDisable, so score pops
 * happen only while the display is shown.
 */
using UnityEngine;
using TMPro;
using Framework.Events;
using DG.Tweening;

public class Hud : MonoBehaviour
{
    public TextMeshProUGUI txtScore;

    // Use this for initialization
    void Awake()
    {
        txtScore.text = "0";
        gameObject.SetActive(false);

        GameEventDispatcher.inst.AddListener<FEvent>(GameEvent.onGameStarted, OnGameStarted);
        GameEventDispatcher.inst.AddListener<FEvent>(GameEvent.onGameFinished, OnGameFinished);
    }

    private void OnDestroy()
    {
        GameEventDispatcher.inst.RemoveListener<FEvent>(GameEvent.onGameStarted, OnGameStarted);
        GameEventDispatcher.inst.RemoveListener<FEvent>(GameEvent.onGameFinished, OnGameFinished);
    }

    void OnEnable()
    {
        GameEventDispatcher.inst.AddListener<FEvent>(GameEvent.onGotScore, OnGotScore);
    }

    private void OnGameFinished(FEvent e)
    {
        gameObject.SetActive(false);
    }

    private void OnGameStarted(FEvent e)
    {
        // Activating the object runs OnEnable, which subscribes to score events.
        gameObject.SetActive(true);
        txtScore.text = GameManager.main.ScoresManager.score.ToString();
    }

    void OnDisable()
    {
        GameEventDispatcher.inst.RemoveListener<FEvent>(GameEvent.onGotScore, OnGotScore);
    }

    void OnGotScore(FEvent e)
    {
        txtScore.text = GameManager.main.ScoresManager.score.ToString();
        // Resetting the scale first means From() always tweens from 1.4 back to 1, so quick
        // repeated scores never leave the text enlarged.
        txtScore.transform.localScale = Vector3.one;
        txtScore.transform.DOScale(1.4f, 0.3f).From();
    }
}
