namespace Framework.Audio
{
	/// <summary>
	/// What a source does when its volume fade ends.
	/// </summary>
	public enum AudioFadeEffectComlpeteAction
	{
		NONE,
		STOP,
		PAUSE
	}
}
