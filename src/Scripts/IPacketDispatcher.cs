/// <summary>
/// Takes a unit and a PacketManager.PACKET_TYPE, returning a bool.
/// </summary>
public interface IPacketDispatcher
{
	bool DispatchPacket(UnitManager u, PacketManager.PACKET_TYPE type);
}
