using Framework.Audio;
using Framework.Mobile;
using Framework.Utils;

/// <summary>
/// Настройки игры
/// </summary>
public class GameSettings 
{
	public const string GAME_NAME = "Javelin Fighting";

	/// <summary>
	/// Each setting is stored under its key and defaults to true.
	/// </summary>
	public static PlayerPrefBool rightHand = new PlayerPrefBool("right_hand", true);
	public static PlayerPrefBool musicEnabled = new PlayerPrefBool("music_enabled", true);
	public static PlayerPrefBool soundEnabled = new PlayerPrefBool("sound_enabled", true);

	/// <summary>
	/// Загружем настройки при старте игры
	/// </summary>
	public static void LoadSettings() 
	{
		// Re-applying the stored values also saves them again and mutes the audio groups to match.
		EnableSound(soundEnabled.Value);
		EnableMusic(musicEnabled.Value);
	}

	/// <summary>
	/// Поменять кнопку управления и мишени
	/// </summary>
	public static void SwapControlHand() 
	{
		rightHand.ValueSave = !rightHand;
	}

	/// <summary>
	/// Отключаем-включаем звук
	/// </summary>
	/// <param name="flag">True - значит включить звук</param>
	public static void EnableSound(bool flag) 
	{
		soundEnabled.ValueSave = flag;
		AudioPlayer.Get.GetGroup("sound").Muted = !flag;
		// Vibration follows the sound setting, so muting sound also turns vibration off.
		VibrationManager.Get.Enabled = flag;
	}

	/// <summary>
	/// Отключаем-включаем музыку
	/// </summary>
	/// <param name="flag">True - значит включить музыку</param>
	public static void EnableMusic(bool flag) 
	{
		musicEnabled.ValueSave = flag;
		AudioPlayer.Get.GetGroup("music").Muted = !flag;
	}	
}
