/*
 * State for a running round: entry starts play, fades a white overlay out over 0.5 s and
 * dispatches onGameStarted, and cleanup dispatches onGameFinished.
 */
using BrilaBex;
using Framework.UI;
using Framework.States;
using Framework.Utils;
using UnityEngine;

public class GamePlay: GameState
{
    public override void OnInit()
    {
        GameManager.main.StartPlay();
        FullScreenFader fader = FullScreenFader.Create(Color.white);
        fader.FadeOut(0.5f);
        CalraVo.Analytics.Track_InstantGameStarted();
        GameEventDispatcher.inst.DispatchWith(GameEvent.onGameStarted);
    }

    public override void OnCleanUp()
    {
        GameEventDispatcher.inst.DispatchWith(GameEvent.onGameFinished);
    }

    public override void StateUpdate()
    {
        // Escape only quits before game over. The round is reported with false and 0, ClearAll
        // runs, and then MainMenu is pushed.
        if (!GameManager.main.GameOver && Input.GetKeyDown(KeyCode.Escape))
        {
            CalraVo.Analytics.Track_InstantGameFinished(false, 0, false);
            GameManager.main.ClearAll();
            GameStateManager.Get.PushState<MainMenu>();
        }
    }
}
