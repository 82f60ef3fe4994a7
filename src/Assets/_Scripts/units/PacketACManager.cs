/*
 * Defines a packet variant that sets rotateWhenMoving after the base setup.
 */
using UnityEngine;

public class PacketACManager : PacketManager
{
	public PacketACManager()
	{
		
	}
	
	public override void Awake()
	{
		base.Awake();
		
		rotateWhenMoving = true;
	}
}
