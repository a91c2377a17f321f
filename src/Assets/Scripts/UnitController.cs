public class UnitController
{
	// Height at which unit models travel over the map.
	public static float modelYMoveInterval = 0.5f;
}
