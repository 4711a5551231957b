/// <summary>
/// String keys passed to GameEventDispatcher. A listener only receives an event when it registers
/// with the same string the sender dispatches.
/// </summary>
public class GameEvent
{
    public static string onPlayerHit = "onPlayerHit";
    public static string onGameOver = "onGameOver";

    public static string onGameStarted = "onGameStarted";
    public static string onGameFinished = "onGameFinished";

    public static string onEnemyHit = "onEnemyHit";
    public static string onThrowerKilled = "onThrowerKilled";

    public static string onGotScore = "onGotScore";
}
