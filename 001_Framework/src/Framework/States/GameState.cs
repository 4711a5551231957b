using UnityEngine;
using System.Collections;
using System;
using UnityEngine.SceneManagement;
using Framework.Utils;

namespace Framework.States
{
	/// <summary>
	/// GameState is the base class for the states run by the GameStateManager.
	/// </summary>
	public class GameState : MonoBehaviour
	{
		/// <summary>
		/// _stateManager is the GameStateManager running this state.
		/// </summary>
		protected GameStateManager _stateManager;
		//indicates that the state was created by or intended for GameStateMgr
		internal bool _autoCreated = false;
		//is it paused
		internal bool _paused = false;
		//whether the state is activated and deactivated along with init and cleanup
		internal bool _autoActivateDeactivate = false;
		//has the state been initialized
		internal bool _initialized = false;
		internal GameStateDefinition _stateDefinition;
		internal GameStateInfo<GameState> _stateInfo;
		internal Type _stateClassType;
		[SerializeField]
		private bool _deactivateInAwake = true;
		private CanvasGroup _canvasGroup;
		private bool _inputEnabled = true;

		public bool Paused
		{
			get { return _paused; }
		}

		public GameStateManager StateManager
		{
			get { return _stateManager; }
		}

		/// <summary>
		/// StateType returns the class type of the state.
		/// </summary>
		public Type StateType
		{
			get { return _stateClassType; }
		}

		/// <summary>
		/// Only used when in UI part of GameState.
		/// </summary>
		public CanvasGroup CanvasGroup
		{
			get
			{
				// Returns null on a non-UI object, so callers must null-check before touching the
				// group.
				if (!(transform is RectTransform))
				{
					return null;
				}
				// Reuses an existing CanvasGroup and adds one only when none is present, so
				// repeated reads never stack extra components.
				if (_canvasGroup == null)
				{
					_canvasGroup = GetComponent<CanvasGroup>();
					if (_canvasGroup == null)
					{
						_canvasGroup = gameObject.AddComponent<CanvasGroup>();
					}
				}
				return _canvasGroup;
			}
		}

		/// <summary>
		/// InputEnabled sets whether the state's CanvasGroup, if any, is interactable.
		/// </summary>
		public bool InputEnabled
		{
			get { return _inputEnabled; }
			set
			{
				// The flag is stored even without a CanvasGroup, so the getter reports the
				// requested value either way.
				_inputEnabled = value;
				if (CanvasGroup)
				{
					CanvasGroup.interactable = _inputEnabled;
				}
			}
		}

		public bool Initialized
		{
			get { return _initialized; }
		}
		
		/// <summary>
		/// InternalInit initializes the gamestate from the GameStateManager instance
		/// that needs it
		/// </summary>
		/// <param name="stateManager">The GameStateManager instance that's going to run this state</param>
		internal void InternalInit(GameStateManager stateManager, bool autoActivateDeactivate)
		{
			_stateManager = stateManager;
			_autoActivateDeactivate = autoActivateDeactivate;
			// Activation happens before OnPreInit and OnInit so those hooks run on an active
			// object.
			if (_autoActivateDeactivate)
			{
				Activate();
			}

			// OnPreInit runs once per init/cleanup cycle; OnInit runs on every InternalInit call.
			if (!Initialized)
			{
				_initialized = true;
				OnPreInit();
			}

			OnInit();

			// Initialized is marked true whether or not a handler is registered. This dereferences
			// _stateInfo, so it must be assigned before InternalInit.
			_stateInfo.Initialized = true;
			if(_stateInfo._data.onInitialized != null)
			{
				_stateInfo._data.onInitialized(_stateInfo);
			}
		}

		/// <summary>
		/// InternalCleanup cleans up the gamestate from the GameStateManager's instance
		/// </summary>
		internal void InternalCleanup()
		{
			//If we're initialized at all, we need to do a cleanup
			if (_initialized)
			{
				// OnCleanUp runs before the cleanup handlers and before _stateInfo is cleared, so
				// overrides can still read GetStateInfo().
				OnCleanUp();
				//Let the virtual implementation determine the cleanup

				//Initialized needs to be set to false so we know this state must be reinitialized
				//the next time we're in the loop and responsible for it

				if (_stateInfo._data.onCleanedUp != null) 
				{
					_stateInfo._data.onCleanedUp(_stateInfo);
				}

				_stateInfo.CleanedUp = true;
				// Dropping the info here means a later InternalInit needs a fresh GameStateInfo
				// assigned first.
				_stateInfo = null;

				if(_autoActivateDeactivate)
				{
					Deactivate();
				}

				// Cleared last so a later InternalInit runs OnPreInit again.
				_initialized = false;
			}
		}

		protected void Awake()
		{
			if (_deactivateInAwake)
			{
				Deactivate();
			}
		}

		public GameStateInfo<GameState> GetStateInfo()
		{
			return _stateInfo;
		}

		/// <summary>
		/// OnPreInit is called the first time the state is initialized.
		/// </summary>
		public virtual void OnPreInit()
		{

		}

		/// <summary>
		/// OnInit is the main game loop init if more things need to be setup or changed.
		/// </summary>
		public virtual void OnInit()
		{

		}

		/// <summary>
		/// OnCleanUp lets us NULL out pointers and do things like remove
		/// loaded files, clear delegates of other static objects.
		/// </summary>
		public virtual void OnCleanUp()
		{

		}

		/// <summary>
		/// When something else is pushed on top, the GSM calls this virtual
		/// function telling us that we need to postpone any animations.
		/// </summary>
		public virtual void OnPause()
		{

		}

		/// <summary>
		/// When the top state is popped and we're notified to come back to life, this
		/// method is called.
		/// </summary>
		/// <param name="data"></param>
		public virtual void OnResume(ReturnData data)
		{

		}
		
		public virtual void StateUpdate()
		{

		}

		public virtual void StateUpdateInput()
		{

		}

		public virtual void StateFixedUpdate()
		{

		}

		public virtual void StateForcedUpdate()
		{

		}

		public virtual void StateLateUpdate()
		{

		}

		/// <summary>
		/// Only the active (top) state can pop itself; returns false and does nothing otherwise.
		/// </summary>
		public bool PopMe(PopOptions options = null)
		{
			GameState state = _stateManager.ActiveState;
			if (state == this)
			{
				_stateManager.PopState(options);
				return true;
			}
			return false;
		}

		public virtual void OnEnterAnimationsFinished()
		{

		}

		public virtual void OnExitAnimationsFinished()
		{
			
		}

		public void Activate()
		{
			GameStateManager chief = PersistentAutoSingleton<GameStateManager>.Get;
			//If they're not the same instance, but chief is the same game object
			if (chief != null && gameObject == PersistentAutoSingleton<GameStateManager>.Get.gameObject)
			{
				enabled = true;
				return;
			}
			if (this != null && gameObject.activeSelf == false)
			{
				gameObject.SetActive(true);
			}
		}

		public void Deactivate()
		{
			GameStateManager chief = PersistentAutoSingleton<GameStateManager>.Get;
			//If they're not the same instance, but chief is the same game object
			if (chief != null && gameObject == chief.gameObject)
			{
				enabled = false;
				return;
			}
			if (this != null && gameObject.activeSelf == true)
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// When the requested scene is already active, no load happens and onComplete runs
		/// immediately.
		/// </summary>
		public void LoadScene(string sceneName, bool async = false, Action onComplete = null)
		{
			if (SceneManager.GetActiveScene().name == sceneName)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}

			if (async)
			{
				StartCoroutine(LoadSceneAsync(sceneName, onComplete));
			}
			else
			{
				SceneManager.LoadScene(sceneName);
				// The scene is only loaded at the end of the frame, so onComplete waits until it is
				// the active one.
				StartCoroutine(WaitForScene(sceneName, onComplete));
			}
		}

		private IEnumerator WaitForScene(string sceneName, Action onComplete)
		{
			yield return new WaitUntil(() => SceneManager.GetActiveScene().name == sceneName);
			onComplete?.Invoke();
		}

		private IEnumerator LoadSceneAsync(string sceneName, Action onComplete = null)
		{
			// Yields until the async operation completes, so onComplete runs once the new scene is
			// loaded.
			yield return SceneManager.LoadSceneAsync(sceneName);
			onComplete?.Invoke();
		}
	}
}
