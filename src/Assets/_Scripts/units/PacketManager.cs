using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class PacketManager : MonoBehaviour
{
	public void GameUpdate()
	{
		throw new System.NotImplementedException();
	}

	public virtual void Awake()
	{
		throw new System.NotImplementedException();
	}

	public static PacketManager GetPacket(PacketManager.PACKET_TYPE a0, UnitManager a1, UnitManager a2)
	{
		throw new System.NotImplementedException();
	}

	public void ReadXML(XmlNode a0)
	{
		throw new System.NotImplementedException();
	}

	public void WriteXML(XmlNode a0)
	{
		throw new System.NotImplementedException();
	}

	public bool destroyed;

	public bool rotateWhenMoving;

	public PacketManager.PACKET_TYPE type;

	public enum PACKET_TYPE
	{
		AC,
		AMMO,
		CONSTRUCTION,
		OPERATE,
		ORE
	}
}
