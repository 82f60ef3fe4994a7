/// <summary>
/// Takes a unit and returns a bool that callers interpret.
/// </summary>
public interface IPacketACDispatcher
{
	bool DispatchPacketAC(UnitManager u);
}
