using System;
using System.Collections.Generic;

namespace Framework.States
{
	/// <summary>
	/// Where a state's content comes from when it is pushed.
	/// </summary>
	public enum GameStateContentType
	{
		// A component added to the GameStateManager's object.
		Script,
		// A component added to the manager, with a scene loaded for it.
		Scene,
		// A component on an object already in a scene.
		SceneObject,
		// A component on a copy of a prefab put under a scene object.
		Prefab
	}

	public enum GameStatePushMethod
	{
		AddOnTop,
		ReplaceAll,
		ReplaceLast
	}

	public enum StartupStateType
	{
		State,
		Scene,
		// Nothing is pushed or loaded; the scene open at start stays.
		CurrentEditorScene
	}

	/// <summary>
	/// How one state is made, shown, pushed and popped; listed in GameStatesListSO.
	/// </summary>
	[Serializable]
	public class GameStateDefinition
	{
		public ScriptReference stateScript;
		public GameStateContentType contentType;
		public GameStatePushMethod pushMethod;

		public bool waitEndOfFrameBeforeLoadScene;
		public SceneReference contentSceneRef;
		public SceneObjectReference sceneObjectRef;
		public PrefabReference contentPrefabRef;
		public SceneObjectReference prefabParentRef;

		public List<IGameStateAnimation> enterAnimations = new List<IGameStateAnimation>();
		public List<IGameStateAnimation> exitAnimations = new List<IGameStateAnimation>();

		public bool allowPushMultipleSameInstancesInTheQueue;
		public bool detachOnExit;
		public bool disableInputWhileEnterAnimation;
		public bool disableInputWhileExitAnimation;
		public bool blockRaycastsWhileExitAnimation;
		public bool autoActivateDeactivate;
	}
}
