/// <summary>
/// A plain data record holding a side, a unit type, a colony and a per-area count to leave.
/// </summary>
public class UnitFlee
{
    public Defines.Side side;

    public Defines.UnitType unitType;

    public int amountToLeavePerArea;

    public Defines.Colony colony;
}
