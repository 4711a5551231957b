namespace SNLibrary
{
	/// <summary>
	/// The social or store platform the game runs on; picks each module's implementation.
	/// </summary>
	public enum PlatformType
	{
		Default,
		GooglePlay,
		Amazon,
		GameCenter,
		IOS,
		WebPlayer,
		Vk,
		Fb,
		Ok,
		Kongregate,
		Newgrounds,
		GameDistribution
	}
}
