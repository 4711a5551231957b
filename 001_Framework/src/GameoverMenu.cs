/*
 * End-of-round screen. OnInit reads the ScoreManager from GameManager.main, shows the score and
 * best score, reports and submits the score, and shows bestMark only for a new best. When sharing
 * is unavailable, the share button's icon is switched and ShareClick opens Moregames instead. Play
 * and Home play the paper sound and then push GamePlay or MainMenu.
 */
using TMPro;
using BrilaBex;
using Framework.Audio;
using Framework.Localization;
using Framework.States;
using Framework.Utils;
using SNLibrary;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class GameoverMenu: GameState
{
    public TextMeshProUGUI txtBestScore;
    public TextMeshProUGUI txtScore;
    
    public GameObject bestMark;

    public Button share;
    public Button btnDownloadAndroid;

    public AudioClip paper;
    
    private ScoreManager _scoreManager;
    
    public override void OnInit()
    {
        _scoreManager = GameManager.main.ScoresManager;
        
        txtBestScore.text = Localization.GetString("BEST_SCORE", _scoreManager.bestScore);
        txtScore.text = Localization.GetString("SCORE", _scoreManager.score);
        
        // Passes true, the score and the new-best flag, where GamePlay's Escape path passes false
        // and 0.
        CalraVo.Analytics.Track_InstantGameFinished(true, _scoreManager.score.Value, _scoreManager.newScoreBest);
        SN.Module<ScoreModule>().SubmitScore(_scoreManager.score.Value);

        bestMark.SetActive(_scoreManager.newScoreBest);

        if (!SN.Module<ScoreModule>().CanShare())
        {
            share.GetComponent<SwitchableIconButton>().SwitchIcon();
        }

        if (SN.Manager.ShowAndroidDownloadLink())
        {
            btnDownloadAndroid.gameObject.SetActive(true);
        }

        // The rater is a fallback: it is tried only on a false return from ShowInterstitial.
        if (!CalraVo.Ads.ShowInterstitial())
        {
            CalraVo.AppRater.TryToShow();
        }
        
        AudioPlayer2D.PlaySound(paper);
    }

    [Beebyte.Obfuscator.SkipRename]
    public void OnDownloadAndroidClick()
    {
        Domains.OpenUrl(SN.Manager.GetAndroidDownloadLink());
    }

    [Beebyte.Obfuscator.SkipRename]
    public void PlayClick()
    {
        AudioPlayer2D.PlaySound(paper);
        GameStateManager.Get.PushState<GamePlay>();
    }

    [Beebyte.Obfuscator.SkipRename]
    public void ShareClick()
    {
        // Checks CanShare again on click, matching the icon switch done in OnInit.
        if (SN.Module<ScoreModule>().CanShare())
        {
            SN.Module<ScoreModule>().ShareScore(_scoreManager.score.Value);
        }
        else
        {
            SN.Manager.Moregames();
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void HomeClick()
    {
        AudioPlayer2D.PlaySound(paper);
        GameStateManager.Get.PushState<MainMenu>();
    }
}
