/*
 * Keeps 10000 secured flags indexed by world UID, the size of the 100-by-100 grid behind
 * WorldManager.worldUID; ClearSecured resets every flag to false.
 */
using UnityEngine;
using System.Xml;

public class SectorProgress
{
	public bool[] secured = new bool[ 10000 ];
	
	public SectorProgress()
	{
	}
	
	public void ClearSecured()
	{
		secured = new bool[ 10000 ];
	}
	
	public bool IsWorldSecure( int worldUID )
	{
		// A UID outside 0..9999 throws IndexOutOfRangeException.
		return secured[ worldUID ];
	}
	
	public static void SetWorldSecured( int sectorUID, int worldUID, bool value )
	{
	}
	
	public void SetWorldSecured( int worldUID, bool value )
	{
	}
	
	public void WriteXML( XmlNode doc )
	{
	}

	public void ReadXML( XmlNode node )
	{
	}
}
