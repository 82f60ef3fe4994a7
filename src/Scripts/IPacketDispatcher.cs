// A unit that sends packets to the units that ask for them (a Command Node, a landed Guppy): true when one went.
public interface IPacketDispatcher
{
	bool DispatchPacket(UnitManager u, PacketManager.PACKET_TYPE type);
}
