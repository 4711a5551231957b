/*
 * Gives the game one shared event dispatcher, created on first access to inst.
 */
using Framework.Events;
using UnityEngine;

public class GameEventDispatcher : FEventDispatcher
{
    private static GameEventDispatcher _inst = null;

    public static GameEventDispatcher inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new GameEventDispatcher();
            }
            return _inst;
        }
    }
}
