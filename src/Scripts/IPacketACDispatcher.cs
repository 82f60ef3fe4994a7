// What sends anti-creeper packets (a Command Node's refinery, a landed Guppy carrying AC): true when one went.
public interface IPacketACDispatcher
{
	bool DispatchPacketAC(UnitManager u);
}
