/*
 * Keeps the game's persistent options in public static fields and moves them to and from one Unity
 * PlayerPrefs string stored under the key GameSettings. That string is an XML document with a
 * GameSettings root and one child element per setting. Read parses it and assigns every saved
 * field. If the whole string is unusable it falls back to DefaultData; if only one element is
 * missing or will not parse, it falls back to a default for that field alone. Write builds a fresh
 * document from the current field values and stores it back. Read or DefaultData must run before
 * Write, because Write calls ToArray on dontShowAgainDialogIDs and those two are what create that
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Every member is static, so the whole process shares one set of settings. The fields are public
/// and are read and changed directly, and a change only lasts across runs once Write has been
/// called.
/// </summary>
public class GameSettings
{
    #region Things that will be saved

    /// <summary>
    /// If its element is missing, Read falls back to true, but DefaultData sets false. A partly
    /// written settings string and an unreadable one therefore start in different display modes.
    /// </summary>
    public static bool fullScreen;
    /// <summary>
    /// DefaultData writes this as the current screen width, the letter x and the height, for
    /// example 1920x1080 on a 1920 by 1080 display. Read's fallback for a missing element is an
    /// empty string instead.
    /// </summary>
    public static string fullScreenRes;

    /// <summary>
    /// Window size in pixels, paired with windowHeight. Read falls back for each dimension on its
    /// own, so a valid width of 1280 with a broken height gives 1280 by 600. DefaultData instead
    /// picks the pair from the screen width.
    /// </summary>
    public static int windowWidth;
    public static int windowHeight;

	/// <summary>
	/// The volumes are parsed with float.Parse on reading. In both Read's fallbacks and DefaultData
	/// they default to 1 for effects and 0.75 for music.
	/// </summary>
	public static float soundEffectsVolume;
	public static float musicVolume;
    public static bool mute;

    public static List<int> dontShowAgainDialogIDs; // modal dialogs to not show again
    
    /// <summary>
    /// The flag and the path are stored as separate elements, and the path is kept even while the
    /// flag is false. Both default to false and empty.
    /// </summary>
    public static bool useCustomDataPath;
    public static string customDataPath;

    public static bool orbitingPlanets;

    /// <summary>
    /// After Read or DefaultData, both names hold a string even if the stored element was missing,
    /// because Read replaces a null result with an empty string.
    /// </summary>
    public static string userName;
    public static string groupName;

    // World Machine settings string
    public static string worldMachineSettings;

    // last load from file dir
    public static string lastLoadFileDir;

    // Show d-level growth
    public static bool showDGrowth;

    // Show opaque AC
    public static bool showOpaqueAC;

    // Show info panels above CNs
    public static bool showCNInfoPanels;
    
    // Show soylent
    public static bool showSoylent;

    // Show explosion VFX
    public static bool showExplosions;

    // Show mist
    public static bool showMist;

    // Use spore alarm
    public static bool sporeAlarm;
    /// <summary>
    /// Has its own CNAlarm element, separate from sporeAlarm. Both default to true in Read and in
    /// DefaultData.
    /// </summary>
    public static bool cnAlarm;

    // disable popup main menu
    public static bool disablePopupMainMenu;

    // don't show close confirmation
    public static bool noCloseConfirmation;

    // don't popup when conversation id done
    public static bool noUnpauseAfterConversation;

    // disable pause button
    public static bool noPauseButton;

    // disable auto save
    public static bool noAutoSave;

    // double buffer lock to screen refresh
    public static bool vsyncWhenPossible;

    // seen the prelude dialog
    public static bool seenPrelude;

    // creeper color
    public static float creeperRed;
    /// <summary>
    /// Creeper color channels. Read's fallbacks (0.35, 0.3, 0.8) repeat DefaultCreeperColor, and
    /// each channel falls back alone, so one bad element resets only that channel.
    /// </summary>
    public static float creeperGreen;
    public static float creeperBlue;

    // antimatter color
    public static float acRed;
    /// <summary>
    /// Antimatter color channels. Read's fallbacks (0, 0.6, 1) repeat DefaultACColor, and each
    /// channel is read and defaulted on its own.
    /// </summary>
    public static float acGreen;
    public static float acBlue;

    // license accepted
    public static bool licenseAccepted;
    /// <summary>
    /// Stored as its own OnlineLicenseAccepted element, independent of licenseAccepted. Both
    /// default to false.
    /// </summary>
    public static bool onlineLicenseAccepted;

    // demo scenario seen
    public static bool demoScreenSeen;

    // check for update
    public static bool checkForUpdate;

    // remove loading screen when ready
    public static bool skipSplash;

    // no tags in new game
    public static bool noTags;
    
    // saved map author
    public static string mapAuthor;
    public static string mapEmail;

    // which saved scenarios are unlocked
    public static bool unlockProspector;
    /// <summary>
    /// DefaultData does not assign the unlock flags. On that fallback path they keep their current
    /// values, which are false unless something has already set them.
    /// </summary>
    public static bool unlockTormented;
    public static bool unlockAlpha;
    public static bool unlockDMD;
    public static bool unlockColonialSpace;
    public static bool unlockLoadFile;
    public static bool unlockCredits;
    public static bool unlockProjects;

    // content server browser saved data
    public static bool cs_favoriteFilter;
    /// <summary>
    /// DefaultData assigns none of the cs_ fields either. After that fallback the string fields
    /// stay null unless something has already set them, while the bools stay false.
    /// </summary>
    public static bool cs_inprogressFilter;
    public static bool cs_completedFilter;
    public static bool cs_notPlayedFilter;
    public static bool cs_downloadedFilter;
    public static string cs_textFilter;
    public static string cs_startNum;

    /// <summary>
    /// Sizes, ratings and page numbers are held as raw strings. Read copies the element text
    /// without parsing it, so any text comes back unchanged and nothing here checks that it is
    /// numeric.
    /// </summary>
    public static string cs_minWidth;
    public static string cs_maxWidth;
    public static string cs_minHeight;
    public static string cs_maxHeight;

    public static string cs_minRating;
    public static bool cs_myRatingsFilter;

    public static string cs_minNumRatings;

    /// <summary>
    /// This is the only browser field parsed as an int. Text such as 2.5 or an empty element makes
    /// int.Parse throw, and the value falls back to 0.
    /// </summary>
    public static int cs_sortBy;
    public static bool cs_reverseSort;

    /// <summary>
    /// Like the cs_ fields, the dmd_ strings are copied as raw text and are not assigned by
    /// DefaultData. Read's only non-empty fallback among them is for dmd_playedfilter.
    /// </summary>
    public static string dmd_playedfilter;
    public static string dmd_namefilter;
    public static string dmd_numfilter;
    public static string dmd_startAt;

    // mission state
    public static int missionMode;
    
    #endregion

    #region load from PlayerPrefs

    /// <summary>
    /// The initializer runs during the class's static initialization, before any of its static
    /// fields is first used, and calls FileManager.GetAppDataDir once.
    /// </summary>
    private static string fp = FileManager.GetAppDataDir();

    /// <summary>
    /// Each setting is assigned in its own try block. When an element is absent, SelectSingleNode
    /// returns null and reading InnerText throws NullReferenceException; when the text will not
    /// parse, Parse throws. Either way the catch sets a default for that one field and the rest of
    /// the settings still load.
    /// </summary>
    public static void Read()
	{
        // All settings share this single PlayerPrefs key, and Write stores to the same key.
        string gameSettingsXmlStr = PlayerPrefs.GetString("GameSettings");
        // Only a null string takes this early exit. An empty or malformed string goes on to
        // LoadXml and is handled by the catch that follows.
        if (gameSettingsXmlStr == null)
        {
            DefaultData();
            return;
        }
        
        XmlDocument xmlDoc;
        // Text that is not well-formed XML, including an empty string, makes LoadXml throw. The
        // catch then applies DefaultData and returns before any per-field reading, so fields
        // DefaultData does not assign keep their earlier values.
        try
        {
            xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(gameSettingsXmlStr);
        }
        catch (Exception)
        {
            {
                DefaultData();
                return;
            }
        }

        // Every block below follows one pattern: select /GameSettings/Name, convert its InnerText,
        // and set a fixed default in the catch. Most of these defaults repeat DefaultData's,
        // though fullScreen, fullScreenRes and the window size differ, so changing a default means
        // checking both places.
        XmlNode node;

        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/FullScreen");
            // Only the exact text True gives true; any other present text, such as true or 1,
            // gives false. An absent element takes the catch value instead, which is true here.
            // Every boolean below follows the same rule.
            fullScreen = node.InnerText == "True";
        }
        catch (Exception)
        {
            fullScreen = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/FullScreenRes");
            fullScreenRes = node.InnerText;
        }
        catch (Exception)
        {
            fullScreenRes = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/WindowWidth");
            // int.Parse throws on text such as 1024.5 or an empty element, so those cases fall
            // back to 800 just as a missing element does.
            windowWidth = int.Parse(node.InnerText);
        }
        catch (Exception)
        {
            windowWidth = 800;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/WindowHeight");
            windowHeight = int.Parse(node.InnerText);
        }
        catch (Exception)
        {
            windowHeight = 600;
        }
        node = null;

        try
		{
            node = xmlDoc.SelectSingleNode("/GameSettings/SoundEffectsVolume");
			// float.Parse uses the current culture's number format. Text it rejects takes the
			// catch value of 1, the same as a missing element.
			soundEffectsVolume = float.Parse(node.InnerText);
		}
		catch(Exception)
		{
			soundEffectsVolume = 1f;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/MusicVolume");
            musicVolume = float.Parse(node.InnerText);
        }
        catch (Exception)
        {
            musicVolume = 0.75f;
        }
        node = null;

        try
		{
            node = xmlDoc.SelectSingleNode("/GameSettings/Mute");
            mute = node.InnerText == "True";
		}
		catch(Exception)
		{
			mute = false;
		}
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/UseCustomDataPath");
            useCustomDataPath = node.InnerText == "True";
        }
        catch (Exception)
        {
            useCustomDataPath = false;
        }
        node = null;

        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/CustomDataPath");
            customDataPath = node.InnerText;
        }
        catch (Exception)
        {
            customDataPath = string.Empty;
        }
        node = null;

        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/DontShowAgainDialogIDs");
            // The element text is passed to XMLHelper.GetIntArrayFromCSV and the result is copied
            // into a new list. Any exception leaves an empty list rather than null, which the
            // ToArray call in Write depends on.
            dontShowAgainDialogIDs = new List<int>(XMLHelper.GetIntArrayFromCSV(node.InnerText));
		}
		catch(Exception)
		{
            dontShowAgainDialogIDs = new List<int>();
		}
        node = null;

        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/OrbitingPlanets");
            orbitingPlanets = node.InnerText == "True";
        }
        catch (Exception)
        {
            orbitingPlanets = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/UserName");
            userName = node.InnerText;
        }
        catch (Exception)
        {
            userName = string.Empty;
        }
        // Whatever happened in the try block above, userName is non-null after this check. The
        // same is done for groupName below.
        if (userName == null)
        {
            userName = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/GroupName");
            groupName = node.InnerText;
        }
        catch (Exception)
        {
            groupName = string.Empty;
        }
        if (groupName == null)
        {
            groupName = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/WorldMachineSettings");
            worldMachineSettings = node.InnerText;
        }
        catch (Exception)
        {
            worldMachineSettings = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/LastLoadFileDir");
            lastLoadFileDir = node.InnerText;
        }
        catch (Exception)
        {
            lastLoadFileDir = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/ShowDGrowth");
            showDGrowth = node.InnerText == "True";
        }
        catch (Exception)
        {
            showDGrowth = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/ShowOpaqueCreeper");
            // The field and the element have different names: showOpaqueAC is stored as
            // ShowOpaqueCreeper. Renaming either side without the other makes this fall back to
            // true on the next Read.
            showOpaqueAC = node.InnerText == "True";
        }
        catch (Exception)
        {
            showOpaqueAC = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/ShowCNInfoPanels");
            showCNInfoPanels = node.InnerText == "True";
        }
        catch (Exception)
        {
            showCNInfoPanels = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/ShowSoylent");
            showSoylent = node.InnerText == "True";
        }
        catch (Exception)
        {
            showSoylent = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/ShowExplosions");
            showExplosions = node.InnerText == "True";
        }
        catch (Exception)
        {
            showExplosions = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/ShowMist");
            showMist = node.InnerText == "True";
        }
        catch (Exception)
        {
            showMist = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/SporeAlarm");
            sporeAlarm = node.InnerText == "True";
        }
        catch (Exception)
        {
            sporeAlarm = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/CNAlarm");
            cnAlarm = node.InnerText == "True";
        }
        catch (Exception)
        {
            cnAlarm = true;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/DisablePopupMainMenu");
            disablePopupMainMenu = node.InnerText == "True";
        }
        catch (Exception)
        {
            disablePopupMainMenu = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/NoCloseConfirmation");
            noCloseConfirmation = node.InnerText == "True";
        }
        catch (Exception)
        {
            noCloseConfirmation = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/NoPauseButton");
            noPauseButton = node.InnerText == "True";
        }
        catch (Exception)
        {
            noPauseButton = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/NoAutoSave");
            noAutoSave = node.InnerText == "True";
        }
        catch (Exception)
        {
            noAutoSave = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/NoUnpauseAfterConversation");
            noUnpauseAfterConversation = node.InnerText == "True";
        }
        catch (Exception)
        {
            noUnpauseAfterConversation = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/VSyncWhenPossible");
            vsyncWhenPossible = node.InnerText == "True";
        }
        catch (Exception)
        {
            vsyncWhenPossible = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/SeenPrelude");
            seenPrelude = node.InnerText == "True";
        }
        catch (Exception)
        {
            seenPrelude = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/CreeperRed");
            // The three creeper fallbacks duplicate DefaultCreeperColor, so the two need to be
            // changed together to keep first-run and partly broken settings the same color.
            creeperRed = float.Parse(node.InnerText);
        }
        catch (Exception)
        {
            creeperRed = 0.35f;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/CreeperGreen");
            creeperGreen = float.Parse(node.InnerText);
        }
        catch (Exception)
        {
            creeperGreen = 0.3f;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/CreeperBlue");
            creeperBlue = float.Parse(node.InnerText);
        }
        catch (Exception)
        {
            creeperBlue = 0.8f;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/ACRed");
            // The antimatter fallbacks duplicate DefaultACColor in the same way as the creeper
            // channels above.
            acRed = float.Parse(node.InnerText);
        }
        catch (Exception)
        {
            acRed = 0f;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/ACGreen");
            acGreen = float.Parse(node.InnerText);
        }
        catch (Exception)
        {
            acGreen = 0.6f;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/ACBlue");
            acBlue = float.Parse(node.InnerText);
        }
        catch (Exception)
        {
            acBlue = 1f;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/LicenseAccepted");
            licenseAccepted = node.InnerText == "True";
        }
        catch (Exception)
        {
            licenseAccepted = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/OnlineLicenseAccepted");
            onlineLicenseAccepted = node.InnerText == "True";
        }
        catch (Exception)
        {
            onlineLicenseAccepted = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/DemoScreenSeen");
            demoScreenSeen = node.InnerText == "True";
        }
        catch (Exception)
        {
            demoScreenSeen = false;
        }
        node = null;

        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/CheckForUpdate");
            checkForUpdate = node.InnerText == "True";
        }
        catch (Exception)
        {
            checkForUpdate = true;
        }
        node = null;

        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/SkipSplash");
            skipSplash = node.InnerText == "True";
        }
        catch (Exception)
        {
            skipSplash = false;
        }
        node = null;

        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/NoTags");
            noTags = node.InnerText == "True";
        }
        catch (Exception)
        {
            noTags = false;
        }
        node = null;

        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/MapAuthor");
            mapAuthor = node.InnerText;
        }
        catch (Exception)
        {
            mapAuthor = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/MapEmail");
            mapEmail = node.InnerText;
        }
        catch (Exception)
        {
            mapEmail = string.Empty;
        }
        node = null;
        try
        {
            // The unlock element names begin with a lowercase letter, unlike most others. XPath
            // matching is case-sensitive, so they must match Write's names exactly.
            node = xmlDoc.SelectSingleNode("/GameSettings/unlockProspector");
            unlockProspector = node.InnerText == "True";
        }
        catch (Exception)
        {
            unlockProspector = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/unlockTormented");
            unlockTormented = node.InnerText == "True";
        }
        catch (Exception)
        {
            unlockTormented = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/unlockAlpha");
            unlockAlpha = node.InnerText == "True";
        }
        catch (Exception)
        {
            unlockAlpha = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/unlockDMD");
            unlockDMD = node.InnerText == "True";
        }
        catch (Exception)
        {
            unlockDMD = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/unlockColonialSpace");
            unlockColonialSpace = node.InnerText == "True";
        }
        catch (Exception)
        {
            unlockColonialSpace = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/unlockLoadFile");
            unlockLoadFile = node.InnerText == "True";
        }
        catch (Exception)
        {
            unlockLoadFile = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/unlockCredits");
            unlockCredits = node.InnerText == "True";
        }
        catch (Exception)
        {
            unlockCredits = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/unlockProjects");
            unlockProjects = node.InnerText == "True";
        }
        catch (Exception)
        {
            unlockProjects = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_favoriteFilter");
            cs_favoriteFilter = node.InnerText == "True";
        }
        catch (Exception)
        {
            cs_favoriteFilter = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_inprogressFilter");
            cs_inprogressFilter = node.InnerText == "True";
        }
        catch (Exception)
        {
            cs_inprogressFilter = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_completedFilter");
            cs_completedFilter = node.InnerText == "True";
        }
        catch (Exception)
        {
            cs_completedFilter = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_notPlayedFilter");
            cs_notPlayedFilter = node.InnerText == "True";
        }
        catch (Exception)
        {
            cs_notPlayedFilter = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_downloadedFilter");
            cs_downloadedFilter = node.InnerText == "True";
        }
        catch (Exception)
        {
            cs_downloadedFilter = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_textFilter");
            cs_textFilter = node.InnerText;
        }
        catch (Exception)
        {
            cs_textFilter = string.Empty;
        }
        node = null;
        try
        {
            // Numbers such as the start index are stored and returned as plain text. A non-numeric
            // value is kept as it is, and only a missing element falls back to empty.
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_startNum");
            cs_startNum = node.InnerText;
        }
        catch (Exception)
        {
            cs_startNum = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_minWidth");
            cs_minWidth = node.InnerText;
        }
        catch (Exception)
        {
            cs_minWidth = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_maxWidth");
            cs_maxWidth = node.InnerText;
        }
        catch (Exception)
        {
            cs_maxWidth = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_minHeight");
            cs_minHeight = node.InnerText;
        }
        catch (Exception)
        {
            cs_minHeight = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_maxHeight");
            cs_maxHeight = node.InnerText;
        }
        catch (Exception)
        {
            cs_maxHeight = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_minRating");
            cs_minRating = node.InnerText;
        }
        catch (Exception)
        {
            cs_minRating = string.Empty;
        }
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_myRatingsFilter");
            cs_myRatingsFilter = node.InnerText == "True";
        }
        catch (Exception)
        {
            cs_myRatingsFilter = false;
        }
        node = null;
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_minNumRatings");
            cs_minNumRatings = node.InnerText;
        }
        catch (Exception)
        {
            cs_minNumRatings = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_sortBy");
            // The sort choice is held as an int. A missing element or one that will not parse
            // gives 0.
            cs_sortBy = int.Parse(node.InnerText);
        }
        catch (Exception)
        {
            cs_sortBy = 0;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/cs_reverseSort");
            cs_reverseSort = node.InnerText == "True";
        }
        catch (Exception)
        {
            cs_reverseSort = false;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/dmd_playedfilter");
            dmd_playedfilter = node.InnerText;
        }
        catch (Exception)
        {
            // When this element is missing, the fallback is the string 3 rather than an empty
            // string.
            dmd_playedfilter = "3";
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/dmd_namefilter");
            dmd_namefilter = node.InnerText;
        }
        catch (Exception)
        {
            dmd_namefilter = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/dmd_numfilter");
            dmd_numfilter = node.InnerText;
        }
        catch (Exception)
        {
            dmd_numfilter = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/dmd_startAt");
            dmd_startAt = node.InnerText;
        }
        catch (Exception)
        {
            dmd_startAt = string.Empty;
        }
        node = null;
        try
        {
            node = xmlDoc.SelectSingleNode("/GameSettings/MissionMode");
            // A missing element or one that will not parse gives missionMode 0, the same value
            // DefaultData uses.
            missionMode = int.Parse(node.InnerText);
        }
        catch (Exception)
        {
            missionMode = 0;
        }
        node = null;
    }

    #endregion

    #region write to PlayerPrefs

    /// <summary>
    /// A new document is built on every call, so the stored string always holds the full current
    /// set rather than a patch of the old one. Element order does not matter to Read, which finds
    /// each setting by its XPath.
    /// </summary>
    public static void Write()
    {
        XmlDocument xmlDoc = new XmlDocument();

        XmlElement xmlNodeRoot = xmlDoc.CreateElement("GameSettings");
        xmlDoc.AppendChild(xmlNodeRoot);

        // Each element name given here must match the path Read selects, including case; otherwise
        // the value is written but read back as its default.
        XMLHelper.WriteNode(xmlNodeRoot, "FullScreen", fullScreen);
        XMLHelper.WriteNode(xmlNodeRoot, "FullScreenRes", fullScreenRes);
        XMLHelper.WriteNode(xmlNodeRoot, "WindowWidth", windowWidth);
        XMLHelper.WriteNode(xmlNodeRoot, "WindowHeight", windowHeight);
        XMLHelper.WriteNode(xmlNodeRoot, "SoundEffectsVolume", soundEffectsVolume);
        XMLHelper.WriteNode(xmlNodeRoot, "MusicVolume", musicVolume);
        XMLHelper.WriteNode(xmlNodeRoot, "Mute", mute);
        XMLHelper.WriteNode(xmlNodeRoot, "UseCustomDataPath", useCustomDataPath);
        XMLHelper.WriteNode(xmlNodeRoot, "CustomDataPath", customDataPath);
        // If dontShowAgainDialogIDs is null this throws NullReferenceException before anything is
        // stored, so Read or DefaultData must have run first.
        XMLHelper.WriteNode(xmlNodeRoot, "DontShowAgainDialogIDs", dontShowAgainDialogIDs.ToArray());
        XMLHelper.WriteNode(xmlNodeRoot, "OrbitingPlanets", orbitingPlanets);
        XMLHelper.WriteNode(xmlNodeRoot, "UserName", userName);
        XMLHelper.WriteNode(xmlNodeRoot, "GroupName", groupName);
        XMLHelper.WriteNode(xmlNodeRoot, "WorldMachineSettings", worldMachineSettings);
        XMLHelper.WriteNode(xmlNodeRoot, "LastLoadFileDir", lastLoadFileDir);
        XMLHelper.WriteNode(xmlNodeRoot, "ShowDGrowth", showDGrowth);
        XMLHelper.WriteNode(xmlNodeRoot, "ShowOpaqueCreeper", showOpaqueAC);
        XMLHelper.WriteNode(xmlNodeRoot, "ShowCNInfoPanels", showCNInfoPanels);
        XMLHelper.WriteNode(xmlNodeRoot, "ShowSoylent", showSoylent);
        XMLHelper.WriteNode(xmlNodeRoot, "ShowExplosions", showExplosions);
        XMLHelper.WriteNode(xmlNodeRoot, "ShowMist", showMist);
        XMLHelper.WriteNode(xmlNodeRoot, "SporeAlarm", sporeAlarm);
        XMLHelper.WriteNode(xmlNodeRoot, "CNAlarm", cnAlarm);
        XMLHelper.WriteNode(xmlNodeRoot, "DisablePopupMainMenu", disablePopupMainMenu);
        XMLHelper.WriteNode(xmlNodeRoot, "NoCloseConfirmation", noCloseConfirmation);
        XMLHelper.WriteNode(xmlNodeRoot, "NoUnpauseAfterConversation", noUnpauseAfterConversation);
        XMLHelper.WriteNode(xmlNodeRoot, "NoPauseButton", noPauseButton);
        XMLHelper.WriteNode(xmlNodeRoot, "NoAutoSave", noAutoSave);
        XMLHelper.WriteNode(xmlNodeRoot, "VSyncWhenPossible", vsyncWhenPossible);
        XMLHelper.WriteNode(xmlNodeRoot, "SeenPrelude", seenPrelude);
        XMLHelper.WriteNode(xmlNodeRoot, "CreeperRed", creeperRed);
        XMLHelper.WriteNode(xmlNodeRoot, "CreeperGreen", creeperGreen);
        XMLHelper.WriteNode(xmlNodeRoot, "CreeperBlue", creeperBlue);
        XMLHelper.WriteNode(xmlNodeRoot, "ACRed", acRed);
        XMLHelper.WriteNode(xmlNodeRoot, "ACGreen", acGreen);
        XMLHelper.WriteNode(xmlNodeRoot, "ACBlue", acBlue);
        XMLHelper.WriteNode(xmlNodeRoot, "LicenseAccepted", licenseAccepted);
        XMLHelper.WriteNode(xmlNodeRoot, "OnlineLicenseAccepted", onlineLicenseAccepted);
        XMLHelper.WriteNode(xmlNodeRoot, "DemoScreenSeen", demoScreenSeen);
        XMLHelper.WriteNode(xmlNodeRoot, "CheckForUpdate", checkForUpdate);
        XMLHelper.WriteNode(xmlNodeRoot, "MapAuthor", mapAuthor);
        XMLHelper.WriteNode(xmlNodeRoot, "MapEmail", mapEmail );
        XMLHelper.WriteNode(xmlNodeRoot, "unlockProspector", unlockProspector);
        XMLHelper.WriteNode(xmlNodeRoot, "unlockTormented", unlockTormented);
        XMLHelper.WriteNode(xmlNodeRoot, "unlockAlpha", unlockAlpha);
        XMLHelper.WriteNode(xmlNodeRoot, "unlockDMD", unlockDMD);
        XMLHelper.WriteNode(xmlNodeRoot, "unlockColonialSpace", unlockColonialSpace);
        XMLHelper.WriteNode(xmlNodeRoot, "unlockLoadFile", unlockLoadFile);
        XMLHelper.WriteNode(xmlNodeRoot, "unlockCredits", unlockCredits);
        XMLHelper.WriteNode(xmlNodeRoot, "unlockProjects", unlockProjects);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_favoriteFilter", cs_favoriteFilter);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_inprogressFilter", cs_inprogressFilter);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_completedFilter", cs_completedFilter);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_notPlayedFilter", cs_notPlayedFilter);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_downloadedFilter", cs_downloadedFilter);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_textFilter", cs_textFilter);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_startNum", cs_startNum);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_minWidth", cs_minWidth);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_maxWidth", cs_maxWidth);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_minHeight", cs_minHeight);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_maxHeight", cs_maxHeight);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_minRating", cs_minRating);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_myRatingsFilter", cs_myRatingsFilter);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_minNumRatings", cs_minNumRatings);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_sortBy", cs_sortBy);
        XMLHelper.WriteNode(xmlNodeRoot, "cs_reverseSort", cs_reverseSort);
        XMLHelper.WriteNode(xmlNodeRoot, "dmd_playedfilter", dmd_playedfilter);
        XMLHelper.WriteNode(xmlNodeRoot, "dmd_namefilter", dmd_namefilter);
        XMLHelper.WriteNode(xmlNodeRoot, "dmd_numfilter", dmd_numfilter);
        XMLHelper.WriteNode(xmlNodeRoot, "dmd_startAt", dmd_startAt);
        XMLHelper.WriteNode(xmlNodeRoot, "SkipSplash", skipSplash);
        XMLHelper.WriteNode(xmlNodeRoot, "NoTags", noTags);
        XMLHelper.WriteNode(xmlNodeRoot, "MissionMode", missionMode);

        // The document is turned into text through a StringWriter because PlayerPrefs stores
        // strings, not XmlDocument objects.
        StringWriter sw = new StringWriter();
        xmlDoc.Save(sw);
        string gameSettingsXmlTxt = sw.ToString();

        // This overwrites the previous settings string under the same key in full.
        PlayerPrefs.SetString("GameSettings", gameSettingsXmlTxt);
        // PlayerPrefs.Save writes modified preferences to storage right away instead of waiting
        // for the application to quit.
        PlayerPrefs.Save();
    }

    #endregion

    // default settings

    private static void DefaultData()
    {
        // DefaultData runs when the stored string is null or is not parsable XML. It resets
        // display, audio, toggles, colors and license flags, but leaves lastLoadFileDir, the
        // unlock flags and the cs_ and dmd_ fields as they are. Read's per-element fallback for
        // fullScreen is true instead.
        fullScreen = false;
        // For a current resolution of 1920 by 1080, this gives the string 1920x1080.
        fullScreenRes = string.Concat(Screen.currentResolution.width.ToString(), "x", Screen.currentResolution.height.ToString());
        
        // A screen 1024 or fewer pixels wide, such as 800 or 1024, gets an 800 by 600 window.
        // Anything wider, such as 1280, gets 1024 by 768.
        if (Screen.currentResolution.width <= 1024)
        {
            windowWidth = 800;
            windowHeight = 600;
        }
        else
        {
            windowWidth = 1024;
            windowHeight = 768;
        }
        
        soundEffectsVolume = 1f;
		musicVolume = 0.75f;
        mute = false;
        useCustomDataPath = false;
        customDataPath = string.Empty;
        // A fresh empty list, which lets Write call ToArray after this fallback.
        dontShowAgainDialogIDs = new List<int>();
        orbitingPlanets = true;
        userName = string.Empty;
        groupName = string.Empty;
        worldMachineSettings = string.Empty;
        showDGrowth = true;
        showOpaqueAC = true;
        showCNInfoPanels = true;
        showSoylent = true;
        showExplosions = true;
        showMist = true;
        sporeAlarm = true;
        cnAlarm = true;
        disablePopupMainMenu = false;
        noCloseConfirmation = false;
        noUnpauseAfterConversation = false;
        noPauseButton = false;
        noAutoSave = false;
        vsyncWhenPossible = false;
        seenPrelude = false;
        // The colors come from the same public helpers that can reset just the colors, so both
        // paths give identical values.
        DefaultCreeperColor();
        DefaultACColor();
        licenseAccepted = false;
        onlineLicenseAccepted = false;
        demoScreenSeen = false;
        checkForUpdate = true;
        skipSplash = false;
        noTags = false;
        mapAuthor = string.Empty;
        mapEmail = string.Empty;
        missionMode = 0;
    }

    /// <summary>
    /// Public so the creeper color can be reset on its own. It only changes the static fields, so
    /// Write must be called afterwards for the reset to persist.
    /// </summary>
    public static void DefaultCreeperColor()
    {
        creeperRed = 0.35f;
        creeperGreen = 0.3f;
        creeperBlue = 0.8f;
    }

    /// <summary>
    /// Public so the antimatter color can be reset on its own. Like DefaultCreeperColor, it needs a
    /// later Write to persist, and its values repeat Read's per-channel fallbacks.
    /// </summary>
    public static void DefaultACColor()
    {
        acRed = 0f;
        acGreen = 0.6f;
        acBlue = 1f;
    }
}
