using System.Collections.Generic;
using UnityEngine;

namespace Framework.States
{
	/// <summary>
	/// The states the GameStateManager can push and what it does at startup; loaded from Resources
	/// as "GameStatesList".
	/// </summary>
	public class GameStatesListSO : ScriptableObject
	{
		public List<GameStateDefinition> states = new List<GameStateDefinition>();

		public StartupStateType startupStateType;
		/// <summary>
		/// Index in states of the state pushed at startup when startupStateType is State.
		/// </summary>
		public int startupStateIndex;
		public SceneReference startupScene;
	}
}
