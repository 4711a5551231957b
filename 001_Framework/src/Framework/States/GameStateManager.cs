/*
 * Keeps a stack of game states, built from the definitions in a states list asset, which
 * SingletonAwake maps by script type. Every push, and every pop made while the manager is busy,
 * goes into a command queue. LateUpdate takes one command per frame, and only when no enter or
 * exit animation runs and no scene is loading. A push creates or finds its state, applies the push
 * method to the current stack and then runs enter animations in a coroutine. A pop runs exit
 * animations in a coroutine before FinalizePopState removes the state, and a detached state leaves
 * the stack at once and finishes its exit from a side list. Update, FixedUpdate and LateUpdate
 * drive the top state, and forced updates reach deeper and detached states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Framework.States
{
	public class GameStateManager : PersistentAutoSingleton<GameStateManager>
	{
		/// <summary>
		/// Set in the inspector; if left empty, SingletonAwake loads the asset named GameStatesList
		/// from Resources.
		/// </summary>
		[SerializeField] private GameStatesListSO _statesListAsset;
		private List<GameStateDefinition> _availableStates;
		/// <summary>
		/// Filled once in SingletonAwake from each definition with a resolved script type, and read
		/// by PushState and after async scene loads.
		/// </summary>
		private Dictionary<Type, GameStateDefinition> _statesMap;

		/// <summary>
		/// The top is the active state, and only it gets input, StateUpdate, StateFixedUpdate and
		/// StateLateUpdate.
		/// </summary>
		private readonly Stack<GameState> _states = new Stack<GameState>();
		/// <summary>
		/// Count of running exit coroutines for pops that are not detached; while it is above zero
		/// the manager is Busy.
		/// </summary>
		private int _numOutAnimations;
		/// <summary>
		/// Raised when a ProcessStateEnter coroutine starts and lowered when it ends; while it is
		/// above zero the manager is Busy.
		/// </summary>
		private int _numInAnimations;
		/// <summary>
		/// True while LoadObjectSceneAsync waits for its scene load, which keeps LateUpdate from
		/// starting other commands.
		/// </summary>
		private bool _sceneLoading;

		/// <summary>
		/// Set by ClearAll and reset at the start of every LateUpdate; the enter and exit loops
		/// leave early when they see it set.
		/// </summary>
		private bool _finishAllAnimationsInNextFrame;

		/// <summary>
		/// Holds states whose exit animations still run after they left the stack; Update gives
		/// them forced updates, and ProcessStateExit or a new push of the same state removes them.
		/// </summary>
		private List<GameState> _detachedExitAnimatedStates = new List<GameState>();


		/// <summary>
		/// Set by InternalPopState when a pop starts exit animations; AddStateByPushMethod clears
		/// it before its pop and reads it afterward.
		/// </summary>
		private bool _lastPopedStateOutAnimated;
		/// <summary>
		/// Definition of the last pushed state, which gives queued pushes their default
		/// currentDetach; pops leave it unchanged.
		/// </summary>
		private GameStateDefinition _currentStateDefinition;


		/// <summary>
		/// LateUpdate takes commands from the front and new requests go to the back, but a push
		/// deferred by AddStateByPushMethod goes back to the front.
		/// </summary>
		private LinkedList<StateCommand> _commandsQueue;

		/// <summary>
		/// A queued request: if popCommand is set it is a pop using popOptions and returnData,
		/// otherwise a push using stateDefinition, pushOptions and stateInfo; state is set only for
		/// a push that was requeued after its state was already created.
		/// </summary>
		public class StateCommand
		{
			public GameStateInfo<GameState> stateInfo;
			public GameStateDefinition stateDefinition;
			public GameState state;
			public PushOptions pushOptions;
			public bool popCommand;
			public PopOptions popOptions;

			public ReturnData returnData;
		}

		protected override void SingletonAwake()
		{
			if (_statesListAsset == null) {
				_statesListAsset = Resources.Load<GameStatesListSO>("GameStatesList");
			}

			_availableStates = _statesListAsset.states;
			_statesMap = new Dictionary<Type, GameStateDefinition>();
			_commandsQueue = new LinkedList<StateCommand>();

			// filling States Map
			foreach (var s in _availableStates)
			{
				var type = s.stateScript.SystemType;
				// Definitions whose script type does not resolve stay out of the map, so PushState
				// cannot reach them.
				if (type == null)
					continue;

				if (_statesMap.ContainsKey(type)) {
					throw new Exception($"GameState '{type}' is already registered in the {nameof(GameStateManager)}!");
				}

				_statesMap.Add(type, s);
			}
		}

		#region Properties

		/// <summary>
		/// While this is true, PopState queues its pops and LateUpdate starts no command.
		/// </summary>
		private bool Busy => _numInAnimations != 0 || _numOutAnimations != 0 || _sceneLoading;

		/// <summary>
		/// Enumerates from the top of the stack down, as Stack&lt;T&gt; does.
		/// </summary>
		public Stack<GameState>.Enumerator Stack => _states.GetEnumerator();
		/// <summary>
		/// Returns a copy, so changing the list does not change the queue.
		/// </summary>
		public List<StateCommand> WaitingQueue => _commandsQueue.ToList();
		public List<GameState> DetachedWithExitAnimationStates => _detachedExitAnimatedStates;

		public GameStateDefinition CurrentStateDefinition => _currentStateDefinition;

		/// <summary>
		/// Null when the stack is empty.
		/// </summary>
		public GameState ActiveState => _states.Count > 0 ? _states.Peek() : null;

		/// <summary>
		/// Returns type of the current GameState.
		/// </summary>
		public Type ActiveStateType
		{
			get
			{
				GameState activeState = ActiveState;
				if (activeState == null)
				{
					return null;
				}
				return activeState.StateType;
			}
		}

		public int StackSize => _states.Count;

		#endregion


		/// <summary>
		/// Gets the state component for a definition in one of four ways. Script adds the component
		/// to the manager's object. Scene adds it and loads the scene now or a frame later.
		/// SceneObject finds an existing component in a scene. Prefab instantiates the prefab under
		/// the parent reference. Components added or instantiated here get _autoCreated, so
		/// FinalizePopState destroys them later. The state and its info are then linked both ways;
		/// a component that is not a GameState throws.
		/// </summary>
		GameState CreateState(GameStateDefinition stateDefinition, GameStateInfo<GameState> stateInfo, PushOptions options)
		{
			GameState state = null;

			if (stateDefinition.contentType == GameStateContentType.Script)
			{
				state = gameObject.AddComponent(stateDefinition.stateScript.SystemType) as GameState;
				if (state == null)
				{
					throw new Exception($"Script '{stateDefinition.stateScript.SystemType}' must inherit GameState class");
				}

				state._autoCreated = true; 
			}
			else if (stateDefinition.contentType == GameStateContentType.Scene)
			{
				state = gameObject.AddComponent(stateDefinition.stateScript.SystemType) as GameState;
				if (state == null)
				{
					throw new Exception($"Script '{stateDefinition.stateScript.SystemType}' must inherit GameState class");
				}

				state._autoCreated = true;

				if (!stateDefinition.waitEndOfFrameBeforeLoadScene)
				{
					// Scenes are compared by path, so a state whose scene is already active does
					// not reload it.
					if (SceneManager.GetActiveScene().path != stateDefinition.contentSceneRef.scenePath)
					{
						var sceneName = SceneHelper.ExtractSceneName(stateDefinition.contentSceneRef.scenePath);
						SceneManager.LoadScene(sceneName);
					}
				}
				else
				{
					// The coroutine waits one frame, loads the scene and then initializes the
					// state, which is why AddStateByPushMethod skips initialization for this case.
					StartCoroutine(LoadSceneCoroutine(stateDefinition.contentSceneRef.scenePath, state, stateDefinition, options));
				}
			}
			else if (stateDefinition.contentType == GameStateContentType.SceneObject)
			{
				// Objects found in a scene keep _autoCreated false, so popping them never destroys
				// them.
				GameObject go = stateDefinition.sceneObjectRef.FindGo();
				if (go == null)
				{
					Debug.Log($"Couldn't find GO '{stateDefinition.sceneObjectRef.objectPath}'. Trying to find by type '{stateDefinition.stateScript.SystemType}'.");
					go = SceneHelper.FindComponentInScene(
						SceneManager.GetSceneByPath(stateDefinition.sceneObjectRef
						.scenePath),
						stateDefinition.stateScript.SystemType,
						true);
				}

				if (go == null)
				{
					throw new Exception($"Couldn't find GO by type '{stateDefinition.stateScript.SystemType}'");
				}

				state = go.GetComponent(stateDefinition.stateScript.SystemType) as GameState;
				if (state == null)
				{
					throw new Exception($"GO '{go}' don't have component of type {stateDefinition.stateScript.SystemType}");
				}
			}
			else if (stateDefinition.contentType == GameStateContentType.Prefab)
			{
				GameObject goPrefab = Instantiate(
					stateDefinition.contentPrefabRef.prefab,
					stateDefinition.prefabParentRef.FindGo().transform);

				goPrefab.name = $"GameState {stateDefinition.stateScript.SystemType}";

				state = goPrefab.GetComponent(stateDefinition.stateScript.SystemType) as GameState;
				if (state == null)
				{
					throw new Exception($"Prefab '{stateDefinition.contentPrefabRef.prefab}' don't have component of type {stateDefinition.stateScript.SystemType}");
				}

				state._autoCreated = true;
			}

			stateInfo.State = state;
			state._stateInfo = stateInfo;
			state._stateDefinition = stateDefinition;
			state._stateClassType = stateDefinition.stateScript.SystemType;

			return state;
		}

		/// <summary>
		/// Applies the push method to the stack and then pushes and starts the new state. AddOnTop
		/// pauses the current top. ReplaceLast pops the top. ReplaceAll pops the top with the given
		/// options and fast-pops every state below it. If the manager is busy afterward, the push
		/// is requeued instead.
		/// </summary>
		void AddStateByPushMethod(GameStateDefinition stateDefinition, GameState state, GameStateInfo<GameState> stateInfo, PushOptions options)
		{
			// pushMethod must already hold a value, as ProcessQueuedCommand ensures; reading Value
			// of an empty nullable throws.
			switch (options.pushMethod.Value)
			{
				case GameStatePushMethod.AddOnTop:
					if (_states.Count > 0)
					{
						_states.Peek()._paused = true;
						_states.Peek().OnPause();
					}
					break;
				case GameStatePushMethod.ReplaceAll:
					_lastPopedStateOutAnimated = false;
					GameState lastState = InternalPopState(new PopOptions {fastPop = options.fastPop, detach = options.currentDetach}, null);
					// A top state whose exit animation is not detached is still on the stack. It
					// is lifted off here so the loop only fast-pops the states under it, then
					// pushed back so its exit coroutine can finalize it.
					if (_lastPopedStateOutAnimated && !options.currentDetach.Value && _states.Count > 0)
					{
						_states.Pop();
					}

					while (_states.Count > 0)
					{
						PopOptions popOptions = new PopOptions();
						popOptions.fastPop = true;
						InternalPopState(popOptions, null);
					}

					if (_lastPopedStateOutAnimated && !options.currentDetach.Value)
					{
						_states.Push(lastState);
					}

					break;
				case GameStatePushMethod.ReplaceLast:
					_lastPopedStateOutAnimated = false;
					InternalPopState(new PopOptions {fastPop = options.fastPop, detach = options.currentDetach}, null);
					break;
			}

			// Example: ReplaceLast on a top with an exit animation that is not detached leaves
			// _numOutAnimations at 1. The push then goes back to the front of the queue as
			// AddOnTop with its created state, so it runs right after the exit ends and the
			// replace step is not repeated.
			if (Busy && !options.currentDetach.Value)
			{
				_commandsQueue.AddFirst(new StateCommand
				{
					stateDefinition = stateDefinition,
					pushOptions = new PushOptions {pushMethod = GameStatePushMethod.AddOnTop, disableInputWhileEnterAnimation = options.disableInputWhileEnterAnimation},
					state = state,
					stateInfo = stateInfo
				});
			}
			else
			{
				// The state being pushed is still finishing a detached exit, as a SceneObject
				// state found again can be. Its exit animations are completed and cleaned up and
				// it is reset with the new info. ProcessStateExit then no longer finds it in the
				// list and leaves it alive.
				int detachedIndex = _detachedExitAnimatedStates.IndexOf(state);
				if (detachedIndex != -1)
				{
					_detachedExitAnimatedStates.RemoveAt(detachedIndex);

					foreach (IGameStateAnimation animation in state._stateDefinition.exitAnimations)
					{
						animation.CompleteImmediate();
						animation.CleanUp();
					}

					state.InternalCleanup();
					state._stateInfo = stateInfo;
				}

				_states.Push(state);

				// Scene states loaded at end of frame are initialized by LoadSceneCoroutine
				// instead.
				if (!(stateDefinition.contentType == GameStateContentType.Scene && stateDefinition.waitEndOfFrameBeforeLoadScene))
				{
					state.InternalInit(this, stateDefinition.autoActivateDeactivate);
					RunStateEnterAnimations(stateDefinition, state, options);
				}

				_currentStateDefinition = stateDefinition;
			}
		}

		/// <summary>
		/// State mode pushes the definition at startupStateIndex, Scene mode only loads a scene and
		/// pushes nothing, and any other mode keeps the scene already open.
		/// </summary>
		public void LoadStartupState()
		{
			if (_statesListAsset.startupStateType == StartupStateType.State)
			{
				// An index outside the states list throws.
				PushState(_availableStates[_statesListAsset.startupStateIndex].stateScript.SystemType);
			}
			else if (_statesListAsset.startupStateType == StartupStateType.Scene)
			{
				var sceneName = SceneHelper.ExtractSceneName(_statesListAsset.startupScene.scenePath);
				SceneManager.LoadScene(sceneName);
			}
			else
			{
				Debug.Log($"[GameStateManager] Startup state is current editor scene.");
			}
		}

		/// <summary>
		/// Never changes the stack directly: it queues a push and returns its info, which
		/// CreateState fills when LateUpdate runs the command. An unregistered type throws.
		/// </summary>
		public GameStateInfo<GameState> PushState(Type stateType, PushOptions options)
		{
			GameStateDefinition stateDefinition;
			if (_statesMap.TryGetValue(stateType, out stateDefinition))
			{
				// Only the last queued command is compared, so A, B, A is allowed even when
				// duplicates are off; a queued pop never counts as a repeat.
				if (_commandsQueue.Count > 0 && !stateDefinition.allowPushMultipleSameInstancesInTheQueue)
				{
					StateCommand lastCommand = _commandsQueue.Last.Value;
					if (!lastCommand.popCommand && lastCommand.stateDefinition.stateScript.SystemType == stateType)
					{
						Debug.Log($"[{nameof(GameStateManager)}] Push multiple instances in the row of the state {stateType} is not allowed. Ignore Push command and return NULL GameStateInfo");
						return null;
					}
				}

				GameStateInfo<GameState> stateInfo = new GameStateInfo<GameState>();
				var stateCommand = new StateCommand { stateDefinition = stateDefinition, pushOptions = options, stateInfo = stateInfo };

				_commandsQueue.AddLast(stateCommand);

				return stateInfo;
			}
			throw new Exception($"GameState '{stateType}' is not registered in the GameStateManager!");
		}

		public GameStateInfo<GameState> PushState(Type stateType)
		{
			return PushState(stateType, new PushOptions());
		}

		/// <summary>
		/// Pushes a new GameState of type T.
		/// </summary>
		public GameStateInfo<T> PushState<T>() where T : GameState
		{
			// The cast goes through GameStateInfo<T>'s conversion: a view sharing the same info, or
			// null for an ignored push.
			return (GameStateInfo<T>)PushState(typeof(T));
		}

		public GameStateInfo<T> PushState<T>(PushOptions options) where T : GameState
		{
			return (GameStateInfo<T>)PushState(typeof(T), options);
		}


		public GameState PopState()
		{
			return PopState(new PopOptions(), null);
		}

		public GameState PopState(ReturnData returnData)
		{
			return PopState(new PopOptions(), returnData);
		}

		public GameState PopState(PopOptions options)
		{
			return PopState(options, null);
		}

		/// <summary>
		/// When the manager is busy the pop is queued and null is returned; the queued options are
		/// filled when the command runs.
		/// </summary>
		public GameState PopState(PopOptions options, ReturnData returnData)
		{
			if (Busy)
			{
				_commandsQueue.AddLast(new StateCommand { popCommand = true, returnData = returnData, popOptions = options });
				return null;
			}

			return InternalPopState(options, returnData);
		}

		public void PopAll(bool fastPop = false)
		{
			// The count is taken first because an animated pop leaves its state on the stack until
			// its exit ends; the pops behind it are then queued, each with its own options.
			int numStates = _states.Count;
			for (int i = 0; i < numStates; i++)
			{
				PopOptions options = new PopOptions();
				options.fastPop = fastPop;
				// Fast pops skip the queue even when the manager is busy, so each one finalizes at
				// once.
				if (fastPop)
				{
					InternalPopState(options, null);
				}
				else
				{
					PopState(options, null);
				}
			}
		}


		/// <summary>
		/// Fills unset options from the top state's definition. Returns the state while its exit
		/// animations run, or the FinalizePopState result, which is null for auto-created states
		/// and when the stack is empty.
		/// </summary>
		GameState InternalPopState(PopOptions options, ReturnData returnData)
		{
			if (_states.Count > 0)
			{
				GameState state = _states.Peek();
				if (!options.detach.HasValue)
				{
					options.detach = state._stateDefinition.detachOnExit;
				}

				if (!options.fastPop.HasValue)
				{
					options.fastPop = false;
				}

				if (!options.disableInputWhileExitAnimation.HasValue)
				{
					options.disableInputWhileExitAnimation = state._stateDefinition.disableInputWhileExitAnimation;
				}

				if (!options.blockRaycastsWhileExitAnimation.HasValue)
				{
					options.blockRaycastsWhileExitAnimation = state._stateDefinition.blockRaycastsWhileExitAnimation;
				}

				// Example: two definition exit animations plus one additional give three
				// animations to run; with none at all the state is finalized at once, just as with
				// fastPop.
				if (!options.fastPop.Value)
				{
					List<IGameStateAnimation> outAnimations = state._stateDefinition.exitAnimations.ToList();
					if (options.additionalExitAnimations != null)
					{
						outAnimations.AddRange(options.additionalExitAnimations);
					}

					if (outAnimations.Count > 0)
					{
						_lastPopedStateOutAnimated = true;

						foreach (var animation in outAnimations)
						{
							// Parallel animations start now, and sequential ones are reset so
							// ProcessStateExit starts them one at a time.
							if (animation.RunParalleled)
							{
								animation.Init(state);
							}
							else
							{
								animation.Initialized = false;
							}
						}

						StartCoroutine(ProcessStateExit(state, outAnimations, options, returnData));

						// The state leaves the stack now and the one below resumes at once, while
						// its exit keeps running from the detached list.
						if (options.detach.Value)
						{
							_states.Pop();
							_detachedExitAnimatedStates.Add(state);

							if (_states.Count > 0 && _states.Peek()._paused)
							{
								_states.Peek()._paused = false;

								if (returnData == null)
								{
									returnData = new ReturnData();
								}

								returnData.ReturnFromStateType = state.StateType;
								_states.Peek().OnResume(returnData);
							}
						}

						// The state is returned while still alive and, unless detached, still on
						// the stack.
						return state;
					}
				}

				return FinalizePopState(state.StateType, returnData);
			}

			return null;
		}

		/// <summary>
		/// Pops the top, unpauses it and cleans it up, then destroys it if the manager created it:
		/// the whole object for a prefab, otherwise just the component. Returns null for a
		/// destroyed state and the popped state otherwise. The stack must not be empty; Stack.Pop
		/// throws on an empty stack.
		/// </summary>
		GameState FinalizePopState(Type currentStateType, ReturnData returnData = null)
		{
			GameState lastPopedState = _states.Pop();
			if (lastPopedState.Paused)
			{
				lastPopedState._paused = false;
			}

			lastPopedState.InternalCleanup();

			if (lastPopedState._autoCreated)
			{
				if (lastPopedState._stateDefinition.contentType == GameStateContentType.Prefab)
				{
					Destroy(lastPopedState.gameObject);
				}
				else
				{
					Destroy(lastPopedState);
				}

				lastPopedState = null;
			}

			// Only a state paused by an AddOnTop push gets OnResume. ReturnData is created when
			// absent so it can carry the type of the state that was popped.
			if (_states.Count > 0 && _states.Peek()._paused)
			{
				_states.Peek()._paused = false;

				if (returnData == null)
				{
					returnData = new ReturnData();
				}

				returnData.ReturnFromStateType = currentStateType;
				_states.Peek().OnResume(returnData);
			}

			return lastPopedState;
		}

		/// <summary>
		/// Copies the definition's enter animations, starts the parallel ones, resets the
		/// sequential ones and passes the copy to ProcessStateEnter; pushes add no extra
		/// animations.
		/// </summary>
		void RunStateEnterAnimations(GameStateDefinition stateDef, GameState state, PushOptions options)
		{
			var inAnimations = stateDef.enterAnimations.ToList();

			foreach (IGameStateAnimation animation in stateDef.enterAnimations)
			{
				if (animation.RunParalleled)
				{
					animation.Init(state);
				}
				else
				{
					animation.Initialized = false;
				}
			}

			StartCoroutine(ProcessStateEnter(stateDef, state, inAnimations, options));
		}

		IEnumerator ProcessStateEnter(GameStateDefinition stateDef, GameState state, List<IGameStateAnimation> inAnimations, PushOptions options)
		{
			// The manager stays busy from here until the decrement at the end.
			_numInAnimations++;

			// Stays true unless input blocking is on, so the restore step at the end only runs
			// when it was set.
			bool savedInputState = true;
			bool lastInputState = false;
			if (options.disableInputWhileEnterAnimation.Value)
			{
				savedInputState = state.InputEnabled;
				state.InputEnabled = false;

				lastInputState = state.InputEnabled;
			}

			int currentAnimation = 0;
			while (true)
			{
				if (options.disableInputWhileEnterAnimation.Value && lastInputState != state.InputEnabled)
				{
					lastInputState = state.InputEnabled;
					savedInputState = lastInputState;
					state.InputEnabled = false;
				}

				int numCompleted = 0;
				int i = 0;
				foreach (var animation in inAnimations)
				{
					// Example with sequential A then B: A starts in the first pass, and in the
					// pass where A is seen complete the index moves to 1, so B starts later in
					// that same pass.
					if (!animation.RunParalleled && currentAnimation == i)
					{
						if (!animation.Initialized)
						{
							animation.Init(state);
						}

						if (animation.IsComplete() && animation.Initialized)
						{
							++currentAnimation;
						}
					}

					if (animation.Initialized && !animation.IsComplete())
					{
						animation.LateUpdate();
					}

					if (animation.IsComplete() && animation.Initialized)
					{
						++numCompleted;
					}

					++i;
				}

				// With no animations, numCompleted and the count are both 0, so the loop ends on
				// its first pass before any yield.
				if (numCompleted == inAnimations.Count || _finishAllAnimationsInNextFrame)
				{
					break;
				}

				yield return null;
			}

			// Called after the loop ends, even when ClearAll cut the animations short.
			state.OnEnterAnimationsFinished();

			foreach (var animation in inAnimations)
			{
				animation.CleanUp();
			}

			if (options.disableInputWhileEnterAnimation.Value)
			{
				state.InputEnabled = savedInputState;
			}

			--_numInAnimations;
		}

		/// <summary>
		/// Works like ProcessStateEnter for exit animations and also sets raycast blocking on the
		/// state's CanvasGroup. Only exits that are not detached count in _numOutAnimations. At the
		/// end, a state that is not detached is finalized through FinalizePopState. A detached
		/// state still in the side list is cleaned up and destroyed here. A detached state that was
		/// pushed again is left alone.
		/// </summary>
		IEnumerator ProcessStateExit(GameState state, List<IGameStateAnimation> outAnimations, PopOptions options, ReturnData returnData = null)
		{
			if (!options.detach.Value)
			{
				_numOutAnimations++;
			}

			bool savedInputState = true;
			// States on a non-UI object have no CanvasGroup, so raycasts are left alone for them.
			bool savedBlockRaycastsState = state.CanvasGroup && state.CanvasGroup.blocksRaycasts;

			bool lastInputState = false;
			if (options.disableInputWhileExitAnimation.Value)
			{
				savedInputState = state.InputEnabled;
				state.InputEnabled = false;

				lastInputState = state.InputEnabled;
			}

			// While the exit runs, blocksRaycasts takes the value from the options; the saved
			// value is restored at the end.
			if (state.CanvasGroup)
			{
				state.CanvasGroup.blocksRaycasts = options.blockRaycastsWhileExitAnimation.Value;
			}

			int currentAnimation = 0;
			while (true)
			{
				if (options.disableInputWhileExitAnimation.Value && lastInputState != state.InputEnabled)
				{
					lastInputState = state.InputEnabled;
					savedInputState = lastInputState;
					state.InputEnabled = false;
				}

				int numCompleted = 0;
				int i = 0;
				foreach (var animation in outAnimations)
				{
					if (!animation.RunParalleled && currentAnimation == i)
					{
						if (!animation.Initialized)
						{
							animation.Init(state);
						}

						if (animation.IsComplete() && animation.Initialized)
						{
							++currentAnimation;
						}
					}

					if (animation.Initialized && !animation.IsComplete())
					{
						animation.LateUpdate();
					}

					if (animation.IsComplete() && animation.Initialized)
					{
						++numCompleted;
					}

					++i;
				}

				if (numCompleted == outAnimations.Count || _finishAllAnimationsInNextFrame)
				{
					break;
				}

				yield return null;
			}

			state.OnExitAnimationsFinished();

			// A detached state missing from the list was pushed again by AddStateByPushMethod,
			// which already cleaned it, so it must not be finalized.
			bool finalize = true;
			int detachedIndex = _detachedExitAnimatedStates.IndexOf(state);
			if (detachedIndex != -1)
			{
				_detachedExitAnimatedStates.RemoveAt(detachedIndex);
			}
			else if (options.detach.Value)
			{
				finalize = false;
			}

			if (finalize)
			{
				// Detached states are no longer on the stack, so FinalizePopState cannot be used
				// for them.
				if (options.detach.Value)
				{
					state.InternalCleanup();
					if (state._autoCreated)
					{
						if (state._stateDefinition.contentType == GameStateContentType.Prefab)
						{
							Destroy(state.gameObject);
						}
						else
						{
							Destroy(state);
						}
					}
				}
				else
				{
					// Pops whatever is on top, which is this state only because the busy count
					// kept other pushes queued while it exited.
					FinalizePopState(state.StateType, returnData);
					--_numOutAnimations;
				}
			}

			foreach (var animation in outAnimations)
			{
				animation.CleanUp();
			}

			if (options.disableInputWhileExitAnimation.Value)
			{
				state.InputEnabled = savedInputState;
			}

			if (state.CanvasGroup)
			{
				state.CanvasGroup.blocksRaycasts = savedBlockRaycastsState;
			}
		}

		/// <summary>
		/// Runs one command taken by LateUpdate. A pop goes through PopState, which runs it at once
		/// because the manager is idle. A push first fills its unset options: currentDetach from
		/// the last pushed definition, fastPop as false, and the push method and input blocking
		/// from the target definition. Then it loads the state's scene, or creates the state
		/// (unless it was requeued) and applies it. The options object is the one the caller
		/// passed, so the filled values stay on it.
		/// </summary>
		void ProcessQueuedCommand(StateCommand command)
		{
			if (command.popCommand)
			{
				PopState(command.popOptions, command.returnData);
			}
			else
			{
				PushOptions options = command.pushOptions;
				if (!options.currentDetach.HasValue)
				{
					// Before any push has happened, currentDetach defaults to false.
					options.currentDetach = (_currentStateDefinition != null) ? _currentStateDefinition.detachOnExit : false;
				}

				if (!options.fastPop.HasValue)
				{
					options.fastPop = false;
				}

				if (!options.pushMethod.HasValue)
				{
					options.pushMethod = command.stateDefinition.pushMethod;
				}

				if (!options.disableInputWhileEnterAnimation.HasValue)
				{
					options.disableInputWhileEnterAnimation = command.stateDefinition.disableInputWhileEnterAnimation;
				}

				// Check for scene load
				if (command.stateDefinition.contentType == GameStateContentType.SceneObject)
				{
					// SceneObject and Prefab states need their scene active first; the coroutine
					// loads the scene and then creates and pushes the state itself, so this
					// command stops here.
					if (SceneManager.GetActiveScene().path != command.stateDefinition.sceneObjectRef.scenePath)
					{
						StartCoroutine(LoadObjectSceneAsync(command.stateDefinition, command.stateDefinition.sceneObjectRef.scenePath, command.stateInfo, options));
						return;
					}
				}
				else if (command.stateDefinition.contentType == GameStateContentType.Prefab)
				{
					if (SceneManager.GetActiveScene().path != command.stateDefinition.prefabParentRef.scenePath)
					{
						StartCoroutine(LoadObjectSceneAsync(command.stateDefinition, command.stateDefinition.prefabParentRef.scenePath, command.stateInfo, options));
						return;
					}
				}

				GameState state = command.state;
				if (state == null)
				{
					state = CreateState(command.stateDefinition, command.stateInfo, options);
				}
				AddStateByPushMethod(command.stateDefinition, state, command.stateInfo, options);
			}
		}

		/// <summary>
		/// Drops every pending push and pop.
		/// </summary>
		public void ClearWaitingStates()
		{
			_commandsQueue.Clear();
		}

		/// <summary>
		/// Empties the queue, fast-pops every state and sets the finish flag, so running enter and
		/// exit loops stop on their next pass.
		/// </summary>
		public void ClearAll()
		{
			ClearWaitingStates();
			PopAll(true);
			_finishAllAnimationsInNextFrame = true;
		}

		/// <summary>
		/// The top state gets StateUpdateInput while input is enabled, and StateUpdate, once it is
		/// initialized. Forced updates go to initialized states from the third from the top down
		/// and to every detached state. Example: with a stack of top, second and third, only the
		/// third gets a forced update.
		/// </summary>
		private void Update()
		{
			if (_states.Count > 0)
			{
				GameState state = _states.Peek();

				if (state._initialized)
				{
					if (state.InputEnabled)
					{
						state.StateUpdateInput();
					}

					state.StateUpdate();
				}
			}

			int stateIndex = 0;
			foreach (var state in _states)
			{
				if (stateIndex > 1 && state._initialized)
				{
					state.StateForcedUpdate();
				}

				stateIndex++;
			}

			foreach (GameState state in _detachedExitAnimatedStates)
			{
				state.StateForcedUpdate();
			}
		}

		private void FixedUpdate()
		{
			if (_states.Count > 0)
			{
				GameState state = _states.Peek();

				if (state._initialized)
				{
					state.StateFixedUpdate();
				}
			}
		}

		/// <summary>
		/// Clears the finish flag after this frame's coroutines have run, updates the top state,
		/// then starts at most one queued command if the manager is idle.
		/// </summary>
		private void LateUpdate()
		{
			_finishAllAnimationsInNextFrame = false;

			if (_states.Count > 0)
			{
				GameState state = _states.Peek();
				if (state._initialized)
				{
					state.StateLateUpdate();
				}
			}

			if (!Busy && _commandsQueue.Count > 0)
			{
				var command = _commandsQueue.First();
				_commandsQueue.RemoveFirst();
				ProcessQueuedCommand(command);
			}
		}

		/// <summary>
		/// Keeps the manager busy for the load so no other command starts, then creates and pushes
		/// the state once the scene is active.
		/// </summary>
		IEnumerator LoadObjectSceneAsync(GameStateDefinition stateDef, string scenePath, GameStateInfo<GameState> stateInfo, PushOptions options)
		{
			_sceneLoading = true;
			var sceneName = SceneHelper.ExtractSceneName(scenePath);
			yield return SceneManager.LoadSceneAsync(sceneName);
			_sceneLoading = false;

			// If the while we were loading the state was removed from the list, reattach state def to the new one
			stateDef = _statesMap[stateDef.stateScript.SystemType];
			GameState state = CreateState(stateDef, stateInfo, options);
			AddStateByPushMethod(stateDef, state, stateInfo, options);
		}

		/// <summary>
		/// Waits one frame and loads the scene if it is not active, then does the initialization
		/// and enter animations that AddStateByPushMethod skipped for this state.
		/// </summary>
		IEnumerator LoadSceneCoroutine(string scenePath, GameState state, GameStateDefinition stateDef, PushOptions options)
		{
			yield return null;

			if (SceneManager.GetActiveScene().path != scenePath)
			{
				var sceneName = SceneHelper.ExtractSceneName(scenePath);
				SceneManager.LoadScene(sceneName);
			}

			state.InternalInit(this, stateDef.autoActivateDeactivate);
			RunStateEnterAnimations(stateDef, state, options);
		}
	}

	/// <summary>
	/// Null fields mean use the default: InternalPopState fills detach, input and raycast settings
	/// from the top state's definition, and fastPop with false. Additional exit animations are
	/// appended after the definition's own.
	/// </summary>
	public class PopOptions
	{
		public bool? detach;
		public bool? fastPop;
		public bool? disableInputWhileExitAnimation;
		public bool? blockRaycastsWhileExitAnimation;
		public IGameStateAnimation[] additionalExitAnimations;
	}

	/// <summary>
	/// Null fields are filled by ProcessQueuedCommand when the push runs; currentDetach sets how
	/// the replaced top state is popped by ReplaceLast and ReplaceAll.
	/// </summary>
	public class PushOptions
	{
		public GameStatePushMethod? pushMethod;
		public bool? currentDetach;
		public bool? fastPop;
		public bool? disableInputWhileEnterAnimation;
	}
}
