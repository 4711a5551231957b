/*
 * Main menu game state. OnInit sets the sound and music toggles from the stored settings, shows
 * the banner and plays a staggered intro: the logos slide in from the sides, Play fades in, and
 * the other buttons fade in while flying out from Play's position. The leaderboard button shows a
 * leaderboard, becomes an invite button or is hidden, depending on what SN offers. Click handlers
 * forward to GameSettings, GameStateManager and SN. OnCleanUp finishes every tween and hides the
 * banner.
 */
using DG.Tweening;
using Framework.Audio;
using Framework.States;
using Framework.Utils;
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;
using BrilaBex;
using SNLibrary;

public class MainMenu : GameState
{
    public CanvasGroup btnPlay;
    public CanvasGroup btnSound;
    public CanvasGroup btnMusic;
    public CanvasGroup btnMoregames;
    public CanvasGroup btnLeaderboard;
    public CanvasGroup btnLike;
    public CanvasGroup btnSwapControls;
    public Button btnDownloadAndroid;
    public Image logoTop;
    public Image logoBottom;

    public override void OnInit()
    {
        // A toggle is checked when its setting is off, because a checked CheckableButton shows its
        // disabled mark.
        InitCheckableButton(btnMusic.gameObject, !GameSettings.musicEnabled.Value);
        InitCheckableButton(btnSound.gameObject, !GameSettings.soundEnabled.Value);

        float delay = 0.4f;
        float t1 = 0.3f;
        float t = 0.4f;
        float step = 0.1f;

        // From(true) makes the offset relative: the top logo starts 1000 units left and 400 up,
        // and the bottom logo mirrors it from the right 0.2s later.
        logoTop.rectTransform.DOLocalMove(new Vector3(-1000, 400f), t1).From(true).SetDelay(delay).SetEase(Ease.Linear);
        logoBottom.rectTransform.DOLocalMove(new Vector3(1000, 400f), t1).From(true).SetDelay(delay + 0.2f).SetEase(Ease.Linear);
        btnPlay.DOFade(0f, t).From().SetDelay(delay);

        delay += step;
        btnSound.DOFade(0f, t).From().SetDelay(delay);
        // Each secondary button starts transparent at Play's position and moves out to its own
        // place, 0.1s after the previous one.
        btnSound.transform.DOMove(btnPlay.transform.position, t).From().SetDelay(delay);

        delay += step;
        btnMoregames.DOFade(0f, t).From().SetDelay(delay);
        btnMoregames.transform.DOMove(btnPlay.transform.position, t).From().SetDelay(delay);

        // Only the shown variants advance the delay, so the following buttons keep an even
        // spacing. With the leaderboard button shown, Like starts at 0.8s; without it, at 0.7s.
        if (SN.Module<ScoreModule>().HasLeaderboard())
        {
            delay += step;
            btnLeaderboard.DOFade(0f, t).From().SetDelay(delay);
            btnLeaderboard.transform.DOMove(btnPlay.transform.position, t).From().SetDelay(delay);
        }
        else if (SN.Manager.CanInvite())
        {
            btnLeaderboard.GetComponent<SwitchableIconButton>().SwitchIcon();

            delay += step;
            btnLeaderboard.DOFade(0f, t).From().SetDelay(delay);
            btnLeaderboard.transform.DOMove(btnPlay.transform.position, t).From().SetDelay(delay);
        }
        else
        {
            btnLeaderboard.gameObject.SetActive(false);
            btnLeaderboard.gameObject.SetActive(false);
        }

        if(SN.Manager.ShowAndroidDownloadLink())
        {
            btnDownloadAndroid.gameObject.SetActive(true);
        }

        delay += step;
        btnLike.DOFade(0f, t).From().SetDelay(delay);
        btnLike.transform.DOMove(btnPlay.transform.position, t).From().SetDelay(delay);

        delay += step;
        btnMusic.DOFade(0f, t).From().SetDelay(delay);
        btnMusic.transform.DOMove(btnPlay.transform.position, t).From().SetDelay(delay);

        delay += step;
        btnSwapControls.DOFade(0f, t).From().SetDelay(delay);
        btnSwapControls.transform.DOMove(btnPlay.transform.position, t).From().SetDelay(delay);

        if(GameSettings.rightHand)
        {
            // SwitchIcon without an argument only shows the second icon, which stands for
            // right-hand controls.
            btnSwapControls.GetComponent<SwitchableIconButton>().SwitchIcon();
        }

        CalraVo.Ads.ShowBanner();
    }
    void InitCheckableButton(GameObject button, bool isChecked)
    {
        CheckableButton cb = button.GetComponent<CheckableButton>();
        cb.Checked = isChecked;
    }

    public override void OnCleanUp()
    {
        // Passing true completes every running tween, on any object, before killing it, so nothing
        // is left half-faded or mid-flight.
        DOTween.KillAll(true);
        CalraVo.Ads.HideBanner();
    }

    /// <summary>
    /// Pushes GamePlay over this state instead of replacing it.
    /// </summary>
    [SkipRename]
    public void OnPlayClick()
    {
        PersistentAutoSingleton<GameStateManager>.Get.PushState<GamePlay>();
    }

    /// <summary>
    /// The toggle flips first and the setting follows it: checked means sound disabled.
    /// </summary>
    [SkipRename]
    public void OnSoundClick()
    {
        CheckableButton cb = btnSound.GetComponent<CheckableButton>();
        cb.Toogle();
        GameSettings.EnableSound(!cb.Checked);
    }

    [SkipRename]
    public void OnMusicClick()
    {
        CheckableButton cb = btnMusic.GetComponent<CheckableButton>();
        cb.Toogle();
        GameSettings.EnableMusic(!cb.Checked);
    }

    [SkipRename]
    public void OnDownloadAndroidClick()
    {
        Domains.OpenUrl(SN.Manager.GetAndroidDownloadLink());
    }

    /// <summary>
    /// Repeats OnInit's check so that a click matches the role the button was given.
    /// </summary>
    [SkipRename]
    public void OnLeaderboardClick()
    {
        if (SN.Module<ScoreModule>().HasLeaderboard())
        {
            SN.Module<ScoreModule>().ShowLeaderboard();
        }
        else if (SN.Manager.CanInvite())
        {
            SN.Manager.Invite();
        }
    }

    [SkipRename]
    public void OnMoregamesClick()
    {
        SN.Manager.Moregames();
    }

    /// <summary>
    /// After the swap, the icon is set from the stored setting so the icon and the setting stay in
    /// step.
    /// </summary>
    [SkipRename]
    public void OnSwapControls()
    {
        GameSettings.SwapControlHand();
        btnSwapControls.GetComponent<SwitchableIconButton>().SwitchIcon(GameSettings.rightHand);
    }

    [SkipRename]
    public void OnLikeClick()
    {
        Application.OpenURL(MobileSettings.PLAY_MARKET_URL);
    }
}
