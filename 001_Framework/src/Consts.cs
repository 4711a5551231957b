/// <summary>
/// Shared throw speed range, 4 to 15, plus an aiming radius.
/// </summary>
public class Consts 
{
	public static float MIN_THROW_POWER = 4;
	public static float MAX_THROW_POWER = 15;

	public static float MAX_AIMING_RADIUS = 2;
  
}
