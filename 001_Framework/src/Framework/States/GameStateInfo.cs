/*
 * Lets typed views of one game state's lifecycle share a single data record holding the state, its
 * initialized and cleaned-up flags and its callbacks. Converting a base view to a derived view
 * copies only the reference to that record, so flags set and handlers added through any view are
 * seen by all of them.
 */
namespace Framework.States
{
    public class GameStateInfo<T> where T : GameState
    {
        public delegate void OnGameStateInfoCallback(GameStateInfo<T> gameStateInfo);
        internal GameStateInfoProxyData _data = new GameStateInfoProxyData();
        public T State
        {
            get
            {
                // Returns null when the stored state is not a T.
                return _data.state as T;
            }
            internal set
            {
                _data.state = value;
            }
        }
        public bool Initialized
        {
            get
            {
                return _data.initialized;
            }
            internal set
            {
                _data.initialized = value;
            }
        }

        public bool CleanedUp
        {
            get
            {
                return _data.cleanedUp;
            }
            internal set
            {
                _data.cleanedUp = value;
            }
        }

        public void AddOnInitializeHandler(OnGameStateInfoCallback callback)
        {
            // The invoker's argument is ignored; the handler receives the view it was registered
            // on, typed as T.
            _data.onInitialized += (a) => { callback(this); };
        }

        public void AddOnCleanUpHandler(OnGameStateInfoCallback callback)
        {
            _data.onCleanedUp += (a) => { callback(this); };
        }

        public static implicit operator GameStateInfo<T>(GameStateInfo<GameState> left)
        {
            // Null maps to null; otherwise the new view shares _data rather than copying it.
            return left == null ? null : new GameStateInfo<T> { _data = left._data };
        }
    }

    internal class GameStateInfoProxyData
    {
        public GameState state;
        public bool initialized;
        public bool cleanedUp;
        public GameStateInfo<GameState>.OnGameStateInfoCallback onInitialized;
        public GameStateInfo<GameState>.OnGameStateInfoCallback onCleanedUp;
    }
}
