namespace Framework.States
{
	/// <summary>
	/// An enter or exit animation of a state, stepped by the GameStateManager each LateUpdate until
	/// complete.
	/// </summary>
	public interface IGameStateAnimation
	{
		/// <summary>
		/// True to start together with the others; false to run after the previous sequential one.
		/// </summary>
		bool RunParalleled { get; }
		bool Initialized { get; set; }

		void Init(GameState state);
		bool IsComplete();
		void LateUpdate();
		void CleanUp();
		void CompleteImmediate();
	}
}
