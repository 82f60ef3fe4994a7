/*
 * Turns game state into XML documents and stores each one in Unity PlayerPrefs as a Base64 string
 * under a key name, then reads it back. Each Save method builds an XmlDocument, either through a
 * subsystem's WriteXML or by writing nodes itself, and hands the bytes to WriteData. WriteData
 * compresses the bytes with SevenZipHelper, can RC4-encrypt them, and Base64-encodes them;
 * ReadData undoes those steps in reverse order, so the flags at each read must match the flags
 * used at the write. SaveMission and LoadMission handle the largest document, /Game, which holds
 * an Info block, units, ammo, packets and other subsystems; units are loaded back in several
 * ordered passes. Built-in system and sector data come from compressed Resources assets instead,
 * and everything depends on shared static state such as SectorManager.ID, GalManager.editMode and
 * GameSpace.instance.
 */
using UnityEngine;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using SevenZip.Compression.LZMA;

/// <summary>
/// Static helpers for all save and load operations
/// </summary>
public class SaveGameManager 
{

	//system data
	public static void SaveSystem()
	{
		//we don't mess with temp missions
		if (SectorManager.ID == 0 || (!GalManager.editMode && SectorManager.ID == 999))
		{
			// Sector ID 0 is never saved, and ID 999 is saved only while GalManager.editMode is
			// set; in those cases nothing is written and no exception is raised.
			return; 
		}


		// The system state is serialized into memory and then stored under the key GUID +
		// "-system.dat". That path compresses the data but does not encrypt it.
		XmlDocument doc = new XmlDocument();
		SystemManager.instance.WriteXML(doc);
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();

		// WriteSystemData swallows any exception, so if the store fails, SaveSystem still returns
		// normally.
		WriteSystemData(SystemManager.instance.GUID, data);

	}

	public static void LoadSystem()
	{

		// ReadSystemData returns null when the key is missing. new MemoryStream(null) then throws,
		// and nothing here catches it, so a missing entry reaches the caller as an exception.
		byte[] data = ReadSystemData(SystemManager.instance.GUID);
		MemoryStream memoryST = new MemoryStream(data);


		XmlDocument doc = new XmlDocument();
		doc.Load(memoryST);
		SystemManager.instance.ReadXML(doc);
	}

	/// <summary>
	/// Called from edit mode to get the current central star.
	/// </summary>
	/// <returns>The system current central star.</returns>
	public static string GetSystemShipCurrentGalaxyObject()
	{

		// Reads the same stored system document as LoadSystem, but only peeks at the "cgo" value
		// under /System/GalShip and applies nothing to SystemManager. There is no try here, so
		// missing data throws.
		byte[] data = ReadSystemData(SystemManager.instance.GUID);
		MemoryStream memoryST = new MemoryStream(data);

		XmlDocument doc = new XmlDocument();
		doc.Load(memoryST);
		

		return XMLHelper.ReadStringNode(doc.SelectSingleNode("/System/GalShip"), "cgo");
	}

	/// <summary>
	/// Called from edit mode to determine what what system we ended up with.
	/// </summary>
	/// <returns>The sector current star.</returns>
	public static string GetSectorCurrentStar()
	{
		// Any failure, such as a missing sector entry or XML that will not parse, makes this
		// method return null instead of throwing.
		try
		{
			byte[] data = ReadSectorData(SectorManager.ID);
			MemoryStream memoryST = new MemoryStream(data);

			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);


			return XMLHelper.ReadStringNode(doc.SelectSingleNode("/Sector"), "cs");
		} catch(System.Exception e)
		{
			return null;
		}
	}
	
	/// <summary>
	/// Built-in system data is a Resources asset whose bytes are only compressed, with no Base64 or
	/// encryption, so it goes straight to Decompress. Any failure is logged with the asset name and
	/// the current system state is left as it was.
	/// </summary>
	public static void LoadSystemInternal(string name)
	{
		try
		{
			// If no asset has this name, or it is not a TextAsset, the cast yields null and .bytes
			// throws; the catch below handles that.
			TextAsset compressedData = Resources.Load(name) as TextAsset;

			byte[] data = SevenZipHelper.Decompress(compressedData.bytes);
			MemoryStream memoryST = new MemoryStream(data);
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			SystemManager.instance.ReadXML(doc);
		}
		catch(System.Exception e)
		{
			UnityEngine.Debug.Log("Tried to load internal system data and failed: " + name);
		}
	}

	//sector data
	public static void SaveSector()
	{
		//we don't mess with temp missions
		if (SectorManager.ID == 0 || (!GalManager.editMode && SectorManager.ID == 999))
		{
			return; 
		}

		// Same guard as SaveSystem. The sector XML is stored under ID + "-sector.dat"; for
		// example, ID 1234 gives the key "1234-sector.dat".
		XmlDocument doc = new XmlDocument();
		SectorManager.instance.WriteXML(doc);
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();

		WriteSectorData(SectorManager.ID, data);
	}

	public static void LoadSector()
	{

		byte[] data = ReadSectorData(SectorManager.ID);
		MemoryStream memoryST = new MemoryStream(data);

		XmlDocument doc = new XmlDocument();
		doc.Load(memoryST);
		SectorManager.instance.ReadXML(doc);
	}

	/// <summary>
	/// Works like LoadSystemInternal but has no try, so a missing asset or a decompression or XML
	/// error reaches the caller as an exception.
	/// </summary>
	public static void LoadSectorInternal(string name)
	{
	
		TextAsset compressedData = Resources.Load(name) as TextAsset;
		
		byte[] data = SevenZipHelper.Decompress(compressedData.bytes);
		MemoryStream memoryST = new MemoryStream(data);
		
		
		XmlDocument doc = new XmlDocument();
		doc.Load(memoryST);
		SectorManager.instance.ReadXML(doc);
	}

	//inhibited system/stars
	public static void SaveInhibited()
	{
		
		// Inhibited data is stored under a fixed key with both compress and encrypt set to true.
		// LoadInhibited passes the same flags because ReadData reverses exactly those steps.
		XmlDocument doc = new XmlDocument();
		InhibitedManager.WriteXML(doc);
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();

		WriteData(data, "inhibited.dat", true, true);
	}

	public static void LoadInhibited()
	{

		// A missing entry makes ReadData return null and the MemoryStream constructor throw. The
		// empty catch then leaves InhibitedManager untouched.
		try{

			byte[] data = ReadData("inhibited.dat", true, true);
			MemoryStream memoryST = new MemoryStream(data);
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			InhibitedManager.ReadXML(doc);

		}catch(System.Exception e)
		{

		}
	}

	//favorites, simple hashset of string names

	public static void SaveFavorites(HashSet<string> favorites)
	{
		
		// Writes a single <favorites> root whose "data" child holds the set's strings.
		// LoadFavorites looks for exactly this shape.
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("favorites");
		doc.AppendChild(root);

		// HashSet has no indexer, so CopyTo fills an array sized to Count. The array order is the
		// set's enumeration order.
		string[] favArray = new string[favorites.Count];
		favorites.CopyTo(favArray);

		XMLHelper.WriteNode(root, "data", favArray);

		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();
		
		WriteData(data, "favorites.dat", true, true);
	}
	
	public static HashSet<string> LoadFavorites()
	{
		
		// Every path returns a new, non-null set. A missing entry, bad XML or an absent node all
		// produce an empty set.
		try{
			
			byte[] data = ReadData("favorites.dat", true, true);
			MemoryStream memoryST = new MemoryStream(data);
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);

			XmlNode root = doc.SelectSingleNode("/favorites");
			string[] favs = XMLHelper.ReadStringArrayNode(root, "data");

			// A null or empty array yields an empty set; otherwise any duplicate strings collapse
			// into one entry.
			if (favs == null || favs.Length == 0) 
			{				
				return new HashSet<string>();
			}
			else
			{
				return new HashSet<string>(favs);
			}
			
		}catch(System.Exception e)
		{
			return new HashSet<string>();
		}
	}


	//hiddens, simple hashset of string names
	
	public static void SaveHidden(HashSet<string> hidden)
	{
		
		// Same layout as SaveFavorites, with the root named "hidden" and its own encrypted key.
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("hidden");
		doc.AppendChild(root);

		string[] hiddensArray = new string[hidden.Count];
		hidden.CopyTo(hiddensArray);
		
		XMLHelper.WriteNode(root, "data", hiddensArray);
		
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();
		
		WriteData(data, "hidden.dat", true, true);
	}
	
	public static HashSet<string> LoadHidden()
	{
		
		try{
			
			byte[] data = ReadData("hidden.dat", true, true);
			MemoryStream memoryST = new MemoryStream(data);
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			
			XmlNode root = doc.SelectSingleNode("/hidden");
			string[] hidden = XMLHelper.ReadStringArrayNode(root, "data");
			
			if (hidden == null || hidden.Length == 0) 
			{				
				return new HashSet<string>();
			}
			else
			{
				return new HashSet<string>(hidden);
			}
			
		}catch(System.Exception e)
		{
			return new HashSet<string>();
		}
	}

	//reports, simple hashset of string names
	
	public static void SaveReports(HashSet<string> reports)
	{
		
		// Same layout as SaveFavorites, with the root named "reports"; LoadReports reads it back
		// from "/reports".
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("reports");
		doc.AppendChild(root);
		
		string[] reportsArray = new string[reports.Count];
		reports.CopyTo(reportsArray);
		
		XMLHelper.WriteNode(root, "data", reportsArray);
		
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();
		
		WriteData(data, "reports.dat", true, true);
	}
	
	public static HashSet<string> LoadReports()
	{
		
		try{
			
			byte[] data = ReadData("reports.dat", true, true);
			MemoryStream memoryST = new MemoryStream(data);
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			
			XmlNode root = doc.SelectSingleNode("/reports");
			string[] reports = XMLHelper.ReadStringArrayNode(root, "data");
			
			if (reports == null || reports.Length == 0) 
			{				
				return new HashSet<string>();
			}
			else
			{
				return new HashSet<string>(reports);
			}
			
		}catch(System.Exception)
		{
			return new HashSet<string>();
		}
	}


	//mission stats
	public static void SaveMissionStats()
	{

		// MissionStats builds the whole document itself; this method only serializes the document
		// and stores it compressed and encrypted.
		XmlDocument doc = new XmlDocument();
		MissionStats.WriteXML(doc);
		
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();
		
		WriteData(data, "missionstats.dat", true, true);
	}
	
	public static void LoadMissionStats()
	{		
		try{

			// Unlike the other stats loaders, this one checks for null explicitly, so a missing
			// entry is skipped quietly while any other failure logs its message.
			byte[] data = ReadData("missionstats.dat", true, true);

			//it's possible that missionstats.dat did not exist
			if (data != null)
			{

				MemoryStream memoryST = new MemoryStream(data);

				
				XmlDocument doc = new XmlDocument();
				doc.Load(memoryST);
				MissionStats.ReadXML(doc);
			}
		}catch(System.Exception e)
		{
			UnityEngine.Debug.Log(e.Message);
		}
	}

	//system stats
	public static void SaveSystemStats()
	{
		
		// Follows the same write and read pattern as the mission stats, under its own fixed key.
		XmlDocument doc = new XmlDocument();
		SystemStats.WriteXML(doc);
		
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();
		
		WriteData(data, "systemstats.dat", true, true);
	}
	
	public static void LoadSystemStats()
	{		
		try{
			
			// A missing entry throws inside the try and is swallowed, leaving SystemStats
			// unchanged.
			byte[] data = ReadData("systemstats.dat", true, true);
			MemoryStream memoryST = new MemoryStream(data);
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			SystemStats.ReadXML(doc);
			
		}catch(System.Exception e)
		{
			
		}
	}


	//artifact stats
	public static void SaveArtifactStats()
	{
		
		// The artifact stats are stored compressed and encrypted; LoadArtifactStats must read them
		// with the same flags.
		XmlDocument doc = new XmlDocument();
		ArtifactStats.WriteXML(doc);
		
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();
		
		WriteData(data, "artifactstats.dat", true, true);
	}
	
	public static void LoadArtifactStats()
	{		
		try{
			
			byte[] data = ReadData("artifactstats.dat", true, true);
			MemoryStream memoryST = new MemoryStream(data);
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			ArtifactStats.ReadXML(doc);
			
		}catch(System.Exception e)
		{
			
		}
	}


	//DMD stats
	public static void SaveDMDStats()
	{
		
		// The DMDStats document goes under "dmd.dat". Its loader below reads that key with
		// matching flags.
		XmlDocument doc = new XmlDocument();
		DMDStats.WriteXML(doc);
		
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();
		
		WriteData(data, "dmd.dat", true, true);
	}
	
	public static void LoadDMDStats()
	{		
		try{
			
			byte[] data = ReadData("dmd.dat", true, true);
			MemoryStream memoryST = new MemoryStream(data);
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			DMDStats.ReadXML(doc);
			
		}catch(System.Exception e)
		{
			
		}
	}

	//DMD name cache
	public static void SaveDMDNameCache()
	{
		
		// Stores the DMDNameCache document under its own encrypted key; a failed load leaves the
		// cache as it was.
		XmlDocument doc = new XmlDocument();
		DMDNameCache.WriteXML(doc);
		
		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();
		
		WriteData(data, "dmdnamecache.dat", true, true);
	}
	
	public static void LoadDMDNameCache()
	{		
		try{
			
			byte[] data = ReadData("dmdnamecache.dat", true, true);
			MemoryStream memoryST = new MemoryStream(data);
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			DMDNameCache.ReadXML(doc);
			
		}catch(System.Exception e)
		{
			
		}
	}




	public static bool SystemDataExists()
	{

		try{

			// The key is built from SystemManager.instance.GUID. The catch turns any exception
			// raised while building it into false.
			return DataExists(SystemManager.instance.GUID + "-system.dat");
		}catch(System.Exception e)
		{
			return false;
		}
	}


	public static void WriteSystemData(string GUID, byte[] data)
	{

		try{
			// The two-argument WriteData overload compresses but never encrypts, which matches
			// ReadSystemData's defaults.
			WriteData(data, GUID + "-system.dat");

		}catch(System.Exception e)
		{

		}
	}

	public static byte[] ReadSystemData(string GUID)
	{
		// Returns the decompressed bytes, or null when no entry exists for this GUID.
		return ReadData(GUID + "-system.dat");
	}

	public static string GetSystemDirectory()
	{

		return string.Empty;

	}

	public static string GetSystemDirectory(int sectorID, string systemGUID)
	{
		
		// Appends the GUID folder to the sector folder. For example, sectorID 1234 and GUID G give
		// "sectors/custom1000/1234/G/".
		return GetSectorDirectory(sectorID) + systemGUID + "/";
		
	}

	//sector data



	public static bool SectorDataExists()
	{
		
		// Checks only that the PlayerPrefs key for the current SectorManager.ID exists; it does
		// not check that the data can be read.
		return DataExists(SectorManager.ID + "-sector.dat");
	}
	


	public static void WriteSectorData(int ID, byte[] data)
	{
		
		// Written compressed and unencrypted, so ReadSectorData's default flags read it back.
		WriteData(data, ID + "-sector.dat");
	}
	
	public static byte[] ReadSectorData(int ID)
	{
		return ReadData(ID + "-sector.dat");
	}


	public static string GetDMDDirectory(string hash)
	{

		// The first character of the hash becomes a subfolder, so a hash starting with "a" maps to
		// "sectors/DMD/a/". An empty hash makes Substring throw.
		string subHash = hash.Substring(0, 1);
		return "sectors/DMD/" + subHash + "/";
	}

	private static string GetSectorDirectory(int sectorID)
	{
		

		string folder;

		// 999 is tested before the < 1000 range, so it goes to "MySector" instead of "internal".
		// IDs below 1000 other than 999, including negative ones, go to "internal".
		if (sectorID == 999)
		{
			folder = "MySector";
		}
		else if (sectorID < 1000)
		{
			folder = "internal";
		}
		else
		{
			// Integer division rounds down to the thousand; for example, 2345 / 1000 = 2, then *
			// 1000 = 2000, giving folder "custom2000".
			int customGroup = (sectorID / 1000) * 1000;
			folder = "custom" + customGroup;
		}


		return "sectors/" + folder + "/" + sectorID + "/";

	}


	public static void PreLoadMission(out int gsw, out int gsh, string dataName)
	{
		// compressed is false because the stored mission is compressed only once. ReadData then
		// just Base64-decodes it, and the overload below does the decompression.
		PreLoadMission(out gsw, out gsh, ReadData(dataName, false));
	}

	public static void PreLoadMission(out int gsw, out int gsh, byte[] compressedData)
	{

		MemoryStream memoryST = null;

		try{

			// Only Width and Height are read. Any failure, including null input, a missing node or
			// a non-numeric value, falls through to the 100 by 100 defaults.
			memoryST = new MemoryStream(SevenZipHelper.Decompress(compressedData));

		
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			
			gsw = int.Parse(doc.SelectSingleNode("/Game/Info/Width").InnerText);
			gsh = int.Parse(doc.SelectSingleNode("/Game/Info/Height").InnerText);
			
		}catch
		{
			gsw = 100;
			gsh = 100;
		}finally
		{

			// Closing the stream is wrapped in its own try so that no exception from Close escapes
			// the finally block.
			try
			{
				if (memoryST != null)
				{
					memoryST.Close();
				}
			}catch{}

		}
		

	}

	public static void PreLoadMissionWithVersion(out int gsw, out int gsh, out string version, byte[] compressedData)
	{
		
		MemoryStream memoryST = null;
		
		try{
			
			// All three outputs come from the same try. If gameVersion is missing, the width and
			// height already parsed are also replaced by the defaults.
			memoryST = new MemoryStream(SevenZipHelper.Decompress(compressedData));
			
			
			XmlDocument doc = new XmlDocument();
			doc.Load(memoryST);
			
			gsw = int.Parse(doc.SelectSingleNode("/Game/Info/Width").InnerText);
			gsh = int.Parse(doc.SelectSingleNode("/Game/Info/Height").InnerText);
			
			version = doc.SelectSingleNode("/Game/Info/gameVersion").InnerText;
			
		}catch
		{
			gsw = 100;
			gsh = 100;
			version = string.Empty;
		}finally
		{
			
			try
			{
				if (memoryST != null)
				{
					memoryST.Close();
				}
			}catch{}
			
		}
		
		
	}


	public static void LoadMission(string fileName,  bool calculateGUID = true)
	{
		// Reads the stored bytes without decompressing them; the overload below decompresses them
		// itself and also hashes them for the GUID.
		LoadMission(ReadData(fileName, false), calculateGUID);
	}
	
	public static void LoadMission(byte[] compressedData,  bool calculateGUID = true)
	{
		
		// Null data returns at once and leaves all GameSpace state unchanged.
		if (compressedData == null) return;

		MemoryStream memoryST = new MemoryStream(SevenZipHelper.Decompress(compressedData));


		XmlDocument doc = new XmlDocument();
		doc.Load(memoryST);
		
		XmlNode gameSpaceMetaInfo = doc.SelectSingleNode("/Game/Info");
		
		// A stored GUID always wins. If it is empty and calculateGUID is set, it is replaced by a
		// hash of the data. If there is no GUID node and calculateGUID is false, the GUID from the
		// previous load is kept.
		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "GUID"))
		{
			GameSpace.instance.GUID = XMLHelper.ReadStringNode(gameSpaceMetaInfo, "GUID");
			
			if (calculateGUID)
			{
				if (GameSpace.instance.GUID == null || GameSpace.instance.GUID == string.Empty)
				{
					// The hash is taken over the compressed stored bytes, so the same saved
					// mission always produces the same GUID.
					GameSpace.instance.GUID = CalculateMissionGUID(compressedData);
				}
			}
		}
		else
		{
			if (calculateGUID)
			{
				GameSpace.instance.GUID = CalculateMissionGUID(compressedData);
			}
		}
		
		
		//optional in game mission mode (default, survival classic, nostop)
		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "missionMode"))
		{
			// missionMode is static and changes only when the node exists, so otherwise the value
			// from the previous mission stays.
			GameSpace.missionMode = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "missionMode");
		}

		//optionil dmdcode
		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "dmdcode"))
		{
			GameSpace.dmdCode = XMLHelper.ReadStringNode(gameSpaceMetaInfo, "dmdcode");
		}
		else
		{
			// Reset to null when absent so that the previous mission's dmdCode does not carry
			// over.
			GameSpace.dmdCode = null;
		}
		
		GameSpace.instance.updateCount = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "UpdateCount");
		
		//optional in game survival record
		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "SecuredUpdateCount"))
		{
			GameSpace.instance.securedUpdateCount = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "SecuredUpdateCount");
		}
		else
		{
			// -1 marks that there is no survival record. securedScore below uses the same marker.
			GameSpace.instance.securedUpdateCount = -1;
		}

		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "SecuredScore"))
		{
			GameSpace.instance.securedScore = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "SecuredScore");
		}
		else
		{
			GameSpace.instance.securedScore = -1;
		}

		
		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "sst"))
		{
			// SaveMission writes "sst" only when includeGUID is set, so otherwise the current
			// SURVIVAL_SPAWN_TIME stays.
			GameSpace.instance.SURVIVAL_SPAWN_TIME = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "sst");
		}

		// SaveMission writes gameVersion only when includeGUID is false, so for other saves this
		// reads whatever XMLHelper returns for a missing node.
		GameSpace.instance.loadedGameVersion = XMLHelper.ReadStringNode(gameSpaceMetaInfo, "gameVersion");
		GameSpace.instance.additionalScore = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "additionalScore");
		GameSpace.instance.cnTimer0 = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "cnTimer0");
		GameSpace.instance.cnTimer1 = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "cnTimer1");
		GameSpace.instance.cnTimer2 = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "cnTimer2");

		GameSpace.instance.totemEnergy = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "TotemEnergy");
		GameSpace.instance.prospectorArtifactType0Count = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "Artifact0");
		GameSpace.instance.prospectorArtifactType1Count = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "Artifact1");
		GameSpace.instance.prospectorArtifactType2Count = XMLHelper.ReadIntNode(gameSpaceMetaInfo, "Artifact2");

		//conditional in this test version
		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "RandSeed"))
		{
			GameSpace.instance.randSeed = XMLHelper.ReadDoubleNode(gameSpaceMetaInfo, "RandSeed");
			
			//hack to fix savegames that managed to get randSeed over BIG number (set back to 0 after victory)
			if (GameSpace.instance.randSeed > int.MaxValue)
			{
				// Values above int.MaxValue are wrapped; for example, 2147483650 % 2147483647 = 3.
				// A value of exactly 2 * int.MaxValue wraps to 0, which the zero check below then
				// turns into 1.
				GameSpace.instance.randSeed = GameSpace.instance.randSeed % ((double)int.MaxValue);
			}

			//hack part 2 - do not allow randSeed to be 0
			if (GameSpace.instance.randSeed == 0)
			{
				GameSpace.instance.randSeed = 1;
			}
		}
		else
		{
			// With no RandSeed node the seed becomes 1, so after this block randSeed is never 0.
			GameSpace.instance.randSeed = 1;
		}
		
		//conditional in this test version
		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "BorderVisible"))
		{
			GameSpace.instance.borderVisible = XMLHelper.ReadBoolNode(gameSpaceMetaInfo, "BorderVisible");
		}
		else
		{
			// Defaults to true when the node is missing. completed and failed below have no
			// default and keep their prior values.
			GameSpace.instance.borderVisible = true;
		}


		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "completed"))
		{
			GameSpace.instance.completed = XMLHelper.ReadBoolNode(gameSpaceMetaInfo, "completed");
		}

		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "failed"))
		{
			GameSpace.instance.failed = XMLHelper.ReadBoolNode(gameSpaceMetaInfo, "failed");
		}
		
		// Read without an existence check, unlike most of the optional Info fields above.
		GameSpace.instance.alternateControlMode = XMLHelper.ReadBoolNode(gameSpaceMetaInfo, "alternateControlMode");




		if (XMLHelper.NodeExists(gameSpaceMetaInfo, "ArtifactsToApply"))
		{
			// Each child is parsed into a new ArtifactData and added through
			// AddArtifactToApplyOnVictory. Nothing here clears the existing entries first.
			XmlNode root = gameSpaceMetaInfo.SelectSingleNode("ArtifactsToApply");
			foreach(XmlNode node in root.ChildNodes)
			{
				ArtifactStats.ArtifactData data = new ArtifactStats.ArtifactData();
				data.ReadXML(node);
				
				GameSpace.instance.AddArtifactToApplyOnVictory(data);
			}
		}


		// Subsystems are read in a fixed order. UnitSettings.PreTemporaryReadXML runs before
		// units, and UnitSettings.ReadXML runs last, after units, ammo, packets and digitalis;
		// moving a call changes which state each ReadXML sees.
		GameSpace.instance.customImages.ReadXML(doc);
		GameSpace.instance.customCharacters.ReadXML(doc);
		
		XmlNode messageNode = doc.SelectSingleNode("/Game/Info/Messages");
		
		//messages optional (old legacy save games)
		if (messageNode != null)
		{
			// The dialog is found by its path in the scene on every load, and only when a Messages
			// node exists.
			MessageDialogManager m = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
			m.ReadXML(messageNode);
		}
		
		GameSpace.instance.terrain.ReadXML(doc);

		GameSpace.instance.creeperSimulation.ReadXML(doc);
		
		GameSpace.instance.scriptManager.ReadXML(doc);
		
		UnitSettings.PreTemporaryReadXML(doc);

		// Units load before ammo and packets.
		LoadUnits(doc);
		LoadAmmo(doc);
		LoadPackets(doc);

		GameSpace.instance.digitalis.ReadXML(doc);

		UnitSettings.ReadXML(doc);

	}
	
	public static string CalculateMissionGUID(string fileName)
	{
		return (CalculateMissionGUID(ReadData(fileName, false)));
	}
	
	public static string CalculateMissionGUID(byte[] data)
	{
		if (data != null)
		{
			// Returns the MD5 of the given bytes, or the literal "empty" when there are no bytes.
			return MD5.Hash(data);
		}
		return "empty";
	}

	public static bool SaveGameExists(string baseName)
	{
		// True if the automatic save or any of the numbered slots 0 to 3 exists for this base
		// name.
		if (PlayerPrefs.HasKey(baseName + "-auto.cw3") ||
			PlayerPrefs.HasKey(baseName + "-0.cw3") ||
			PlayerPrefs.HasKey(baseName + "-1.cw3") ||
			PlayerPrefs.HasKey(baseName + "-2.cw3") ||
			PlayerPrefs.HasKey(baseName + "-3.cw3"))
		{
			return true;
		}
		
		return false;
	}
	
	public static void SaveMission(string slot, bool includeGUID = true)
	{

		XmlDocument doc = new XmlDocument();
		XmlElement game = doc.CreateElement("Game");
		doc.AppendChild(game);

		// UnitSettings writes directly under <Game>, before the Info block is created.
		UnitSettings.WriteXML(game);

		XmlElement gameSpaceMetaInfo = XMLHelper.WriteNode(game, "Info");
		// includeGUID picks one of two layouts. With it set, GUID and sst are written; without it,
		// both are left out and gameVersion is fixed to "2.05".
		if (includeGUID)
		{
			XMLHelper.WriteNode(gameSpaceMetaInfo, "GUID", GameSpace.instance.GUID);
		}
		else
		{
			//delibaretly do not include GUID, for backward compatibility
		}

		if (GameSpace.dmdCode != null)
		{
			XMLHelper.WriteNode(gameSpaceMetaInfo, "dmdcode", GameSpace.dmdCode);
		}

		XMLHelper.WriteNode(gameSpaceMetaInfo, "missionMode", GameSpace.missionMode);

		// Width and Height come from the GameSpace constants; PreLoadMission reads them without
		// loading the whole mission.
		XMLHelper.WriteNode(gameSpaceMetaInfo, "Width", GameSpace.GAMESPACE_WIDTH);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "Height", GameSpace.GAMESPACE_HEIGHT);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "UpdateCount", GameSpace.instance.updateCount);

		XMLHelper.WriteNode(gameSpaceMetaInfo, "TotemEnergy", GameSpace.instance.totemEnergy);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "Artifact0", GameSpace.instance.prospectorArtifactType0Count);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "Artifact1", GameSpace.instance.prospectorArtifactType1Count);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "Artifact2", GameSpace.instance.prospectorArtifactType2Count);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "additionalScore", GameSpace.instance.additionalScore);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "cnTimer0", GameSpace.instance.cnTimer0);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "cnTimer1", GameSpace.instance.cnTimer1);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "cnTimer2", GameSpace.instance.cnTimer2);

		//hack to reuse save data for different purposes in 2.05
		XMLHelper.WriteNode(gameSpaceMetaInfo, "RandSeed", GameSpace.instance.randSeed);

		XMLHelper.WriteNode(gameSpaceMetaInfo, "BorderVisible", GameSpace.instance.borderVisible);

		XMLHelper.WriteNode(gameSpaceMetaInfo, "completed", GameSpace.instance.completed);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "failed", GameSpace.instance.failed);
		XMLHelper.WriteNode(gameSpaceMetaInfo, "alternateControlMode", GameSpace.instance.alternateControlMode);

		if (!includeGUID)
		{
			XMLHelper.WriteNode(gameSpaceMetaInfo, "gameVersion", "2.05");
		}

		//for recovered games, besically autoSaves, Restart restores field to most fittest gameVersion
		if (includeGUID)
		{
			XMLHelper.WriteNode(gameSpaceMetaInfo, "sst", GameSpace.instance.SURVIVAL_SPAWN_TIME);
		}

		// The node is written only for a non-null, non-empty list. LoadMission treats a missing
		// node as nothing to add.
		if (GameSpace.instance.artifactsToApplyOnVictory != null)
		{
			if (GameSpace.instance.artifactsToApplyOnVictory.Count > 0)
			{
				XmlElement root = XMLHelper.WriteNode(gameSpaceMetaInfo, "ArtifactsToApply");
				foreach(ArtifactStats.ArtifactData artifact in GameSpace.instance.artifactsToApplyOnVictory)
				{
					artifact.WriteXML(root);
				}
			}
		}

		//to keep track of old versions, only save when messages are present
		MessageDialogManager m = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
		// Messages are saved only when there are some. LoadMission skips the Messages node when it
		// is absent.
		if (m.messages.Count > 0)
		{
			m.WriteXML(gameSpaceMetaInfo);
		}
		
		GameSpace.instance.customImages.WriteXML(game);
		GameSpace.instance.customCharacters.WriteXML(game);
		
		// LoadUnits, LoadAmmo and LoadPackets find their elements by /Game/... paths, so the order
		// written here need not match the load order.
		SaveUnits(game);
		SaveAmmo(game);
		SavePackets(game);
		GameSpace.instance.terrain.WriteXML(game);
		GameSpace.instance.creeperSimulation.WriteXML(game);
		GameSpace.instance.digitalis.WriteXML(game);

		GameSpace.instance.scriptManager.WriteXML(game);

		MemoryStream memoryST = new MemoryStream();
		doc.Save(memoryST);
		byte[] data = memoryST.ToArray();

		// The slot name is the PlayerPrefs key. Defaults apply here: the data is compressed and
		// not encrypted.
		WriteData(data, slot);

	}
	
	public static void WriteData(byte[] data, string dataName, bool compress = true)
	{
		// This overload never encrypts.
		WriteData(data, dataName, compress, false);
	}

	/// <summary>
	/// The stages run as compress, then optional encrypt, then Base64, then PlayerPrefs.
	/// PlayerPrefs.Save writes to disk at once instead of waiting for Unity to do it later.
	/// </summary>
	public static void WriteData(byte[] data, string dataName, bool compress, bool encrypt)
	{
		byte[] compressedData;
		
		if (compress)
		{
			compressedData = SevenZipHelper.Compress(data);
		}
		else
		{
			compressedData = data;
		}


		if (encrypt)
		{
			// The key comes from the UTF-8 bytes of a fixed string and must be the same as in
			// ReadData; any change makes existing encrypted entries unreadable.
			byte[] encrypedData = RC4.Encrypt(System.Text.Encoding.UTF8.GetBytes("babylon5redux"), compressedData);
			compressedData = encrypedData;
		}

		
		// PlayerPrefs holds only strings, ints and floats, so the binary data is Base64-encoded.
		PlayerPrefs.SetString(dataName, System.Convert.ToBase64String(compressedData));
		PlayerPrefs.Save();
	}
	
	public static byte[] ReadData(string dataName, bool compressed = true)
	{
		return ReadData(dataName, compressed, false);
	}

	public static byte[] ReadData(string dataName, bool compressed, bool encrypted)
	{
		byte[] data = null;
		
		// GetString returns an empty string for a missing key, so both a missing key and an empty
		// stored value end with null being returned.
		string temp = PlayerPrefs.GetString(dataName);
		if (temp != string.Empty)
		{
			data = System.Convert.FromBase64String(temp);
		}
		
		if (data != null)
		{
			byte[] decompressedData = null;
			
			// Decryption has to come before decompression because WriteData compressed the data
			// first and then encrypted it.
			if (encrypted)
			{
				byte[] decryptedData = RC4.Decrypt(System.Text.Encoding.UTF8.GetBytes("babylon5redux"), data);
				data = decryptedData;
			}

			if (compressed)
			{
				decompressedData = SevenZipHelper.Decompress(data);
			}
			else
			{
				decompressedData = data;
			}

			return decompressedData;
		}
		return null;
	}
	
	public static string DataLastWriteTime(string dataName)
	{
		// The timestamp is read from a separate companion key, dataName + "-time", parsed as a
		// round-trip date and shown in local time. A missing or unparseable value gives null.
		if (!DataExists(dataName)) return null;

		try{
			return System.DateTime.Parse(PlayerPrefs.GetString(dataName + "-time"), null, System.Globalization.DateTimeStyles.RoundtripKind).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}catch(System.Exception e)
		{
			return null;
		}
	}


	public static string DataCreationTime(string dataName)
	{
		if (!DataExists(dataName)) return null;


		try{
			return "TODO";
		}catch(System.Exception e)
		{
			return null;
		}
	}

	public static bool DataExists(string dataName)
	{
		// This only checks that the key exists; the stored string may still fail to decode.
		return PlayerPrefs.HasKey(dataName);
	}

	public static void SaveUnits(XmlNode doc)
	{
		XmlElement units = XMLHelper.WriteNode(doc, "Units");
		
		// Every object tagged "UnitTag" is visited. Units with doNotPersist or destroyed set are
		// left out of the save.
		GameObject[] list = GameObject.FindGameObjectsWithTag("UnitTag");
		
		foreach(GameObject obj in list)
		{
			UnitManager unit = obj.GetComponent<UnitManager>();
			
			if (!unit.doNotPersist && !unit.destroyed)
			{
				XmlNode node = unit.WriteXML(units);

				if (unit.managers.Count > 0)
				{
					// Each unit's managers are written as children of a "Managers" element inside
					// that unit's own node, which LoadUnitsPass reads back per unit.
					XmlElement managers = XMLHelper.WriteNode(node, "Managers");
					foreach(IManager man in unit.managers)
					{
						man.WriteXML(managers);
					}
				}
			}
			
		}
	}
	
	public static void LoadUnits(XmlNode doc)
	{
		XmlNode units = doc.SelectSingleNode("/Game/Units");

		//special priority pass
		string[] ppasses = new string[]{"CommandNode", "SupplyDroneLandingPad", "AETower", "PowerZone"};
		// Pass one loads only these priority types, before anything else.
		LoadUnitsPass(units, ppasses, false);

		// In skip mode this pass loads every type not on the list. The list is exactly the union
		// of the other three passes, so each type loads once; a type added to another pass but not
		// here would load twice.
		string[] otherPasses = new string[]{"BomberDrone", "StrafeDrone", "Runner", "Sniper", "CommandNode", "SupplyDroneLandingPad", "AETower", "PowerZone"};
		LoadUnitsPass(units, otherPasses, true);

		string[] passes = new string[]{"BomberDrone", "StrafeDrone", "Runner"};

		// The drone and Runner types load after all the general units.
		LoadUnitsPass(units, passes, false);

		//sniper last because it needs to check for mines and enemies to snipe to acquire lock
		string[] lastPass = new string[]{"Sniper"};
		LoadUnitsPass(units, lastPass, false);
		
	}

	private static void LoadUnitsPass(XmlNode unitsNode, string[] statedUnits, bool skip)
	{

		// A null filter loads every node. When skip is true, listed names are excluded; when it is
		// false, only listed names are loaded.
		foreach(XmlNode node in unitsNode.ChildNodes)
		{
			if (statedUnits != null)
			{
				if (skip)
				{
					if (System.Array.IndexOf<string>(statedUnits, node.Name) >= 0)
					{
						continue;
					}
				}
				else
				{
					if (System.Array.IndexOf<string>(statedUnits, node.Name) < 0)
					{
						continue;
					}
				}
			}
			
			if (node.Name == "ACRefinery")
			{
				//is now added as child node of command node in the scene

				//even if we would detect ACRefinery units we cant load them here because thier GUIDs
				//are linked to commandnode GO instance GUIDs (someday fix)
				continue;
			}

			//roamer nests are no loaded back, they are opposed to be loaded by their parents
			if (node.Name == "RoamerNest")
			{
				continue;
			}

			int x, y;
			
			// Each unit is created from its element name at (0, 0) and then given its saved state
			// by ReadXML.
			GameObject newUnit = GameSpace.instance.commandCenter.CreateUnit(node.Name, 0, 0, false, out x, out y, true, true);


			if (newUnit == null) continue; //catch the unthinkable!
			
			UnitManager manager = newUnit.GetComponent<UnitManager>();
			manager.ReadXML(node);
			
			// Keeps currentUID above every loaded UID. For example, if currentUID is 8 and a unit
			// loads with UID 12, currentUID becomes 13.
			if (manager.unitUID >= UnitManager.currentUID)
			{
				UnitManager.currentUID = manager.unitUID + 1;
			}

			XmlNode managers = node.SelectSingleNode("Managers");
			if (managers != null)
			{
				foreach(XmlNode child in managers.ChildNodes)
				{
					// The element name is resolved as a type name through Type.GetType. If the
					// unit has no component of that type, the manager is skipped.
					IManager man = (IManager)newUnit.GetComponentInChildren(System.Type.GetType(child.Name));
					if (man != null)
					{
						man.ReadXML(child);
					}
				}
			}
		}
	}
	
	public static void SaveAmmo(XmlNode doc)
	{
		// Ammo marked destroyed is left out; every other "AmmoTag" object is written.
		XmlElement ammos = XMLHelper.WriteNode(doc, "Ammo");
		
		GameObject[] list = GameObject.FindGameObjectsWithTag("AmmoTag");
		
		foreach(GameObject obj in list)
		{
			AmmoManager ammo = obj.GetComponent<AmmoManager>();
			
			if (!ammo.destroyed)
			{
				ammo.WriteXML(ammos);
			}
		}
	}
	
	public static void LoadAmmo(XmlNode doc)
	{
		XmlNode ammos = doc.SelectSingleNode("/Game/Ammo");

		// A single unfiltered pass loads every ammo element.
		LoadAmmoPass(ammos, null, false);
	}
	
	private static void LoadAmmoPass(XmlNode ammosNode, string[] statedAmmos, bool skip)
	{
		foreach(XmlNode node in ammosNode.ChildNodes)
		{
			if (statedAmmos != null)
			{
				if (skip)
				{
					if (System.Array.IndexOf<string>(statedAmmos, node.Name) >= 0)
					{
						continue;
					}
				}
				else
				{
					if (System.Array.IndexOf<string>(statedAmmos, node.Name) < 0)
					{
						continue;
					}
				}
			}

			// Each ammo element is loaded on its own, so one failure is logged and skipped without
			// stopping the rest.
			try{
				AmmoManager ammo = AmmoManager.GetAmmo(node.Name);
				ammo.ReadXML(node);
			}catch(System.Exception e)
			{
				UnityEngine.Debug.Log("Could not load ammo: " + node.Name);
				UnityEngine.Debug.Log(e.ToString());
			}
		}
	}
	
	public static void SavePackets(XmlNode doc)
	{
		// All three pools write into this one "Packets" element; the string argument only chooses
		// the pool, it is not an element name.
		XmlElement packets = XMLHelper.WriteNode(doc, "Packets");
		
		SavePackets(packets, "Packets");
		SavePackets(packets, "PacketsOre");
		SavePackets(packets, "PacketsAC");		
	}
	
	public static void LoadPackets(XmlNode doc)
	{
		PacketManager packet;
		XmlNode packets = doc.SelectSingleNode("/Game/Packets");
		XmlNode type;
		
		foreach(XmlNode node in packets.ChildNodes)
		{
			// The pool is not recorded in the element name, so the packet type is taken from the
			// "t" child, parsed as an int. There is no try here, so a missing or non-numeric "t"
			// throws out of LoadMission.
			type = node.SelectSingleNode("t");
			
			// Enum.ToObject accepts any int, including ones that match no defined PACKET_TYPE.
			PacketManager.PACKET_TYPE packetType = (PacketManager.PACKET_TYPE) System.Enum.ToObject(typeof(PacketManager.PACKET_TYPE), int.Parse(type.InnerText));
			
			packet = PacketManager.GetPacket(packetType, null, null);
			packet.ReadXML(node);

		}
	}
	
	private static void SavePackets(XmlNode doc, string packet_type)
	{
		
		PacketManager[] list = null;
		
		// An unrecognized name leaves list null, and then nothing is written.
		if (packet_type == "Packets")
		{
			list = GameSpace.instance.packetPool.GetActiveManagers();
		}
		else if (packet_type == "PacketsOre")
		{
			list = GameSpace.instance.packetOrePool.GetActiveManagers();
		}
		else if (packet_type == "PacketsAC")
		{
			list = GameSpace.instance.packetACPool.GetActiveManagers();
		}

		
		if (list != null)
		{
			foreach(PacketManager packet in list)
			{
				// Packets marked destroyed are left out of the save.
				if (!packet.destroyed)
				{
					packet.WriteXML(doc);
				}
			}
		}
	}
}
