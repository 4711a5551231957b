/// <summary>
/// Forces a game over by dispatching onGameOver without event data.
/// </summary>
public class SROptions
{
	public void GameOver()
	{
		GameEventDispatcher.inst.DispatchWith(GameEvent.onGameOver, null);
	}


}
