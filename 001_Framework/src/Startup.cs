/*
 * RuntimeInitializeOnLoadMethod makes Main run once on load without any instance. It sets 60 fps,
 * starts the debug tool, and loads settings before GameStateManager loads the startup state, so
 * states see the stored values. An instance plays the music clip on Start and stops it when
 * destroyed.
 */
using Framework.Audio;
using Framework.States;
using Framework.Utils;
using UnityEngine;

public class Startup : MonoBehaviour
{
    [RuntimeInitializeOnLoadMethod]
    public static void Main()
    {
        Application.targetFrameRate = 60;
        SRDebug.Init();

        Debug.Log(string.Format("Game '{0} {1}' started", Application.productName, Application.version));

        GameSettings.LoadSettings();
        PersistentAutoSingleton<GameStateManager>.Get.LoadStartupState();
    }
    AudioSourceEx _music;
    public AudioClip music;

    // Use this for initialization
    public void Start()
    {
        _music = AudioPlayer2D.PlayMusic(music);
    }
    
    private void OnDestroy()
    {
        // Stops only a track this instance actually started.
        if (_music != null)
        {
            _music.Stop();
        }
    }
}
