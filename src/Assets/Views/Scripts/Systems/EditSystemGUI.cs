/*
 * Draws the editor's immediate-mode windows: either a world-creation dialog, or property windows
 * for the selected galaxy objects, the selected stars and a message dialog manager. The owner
 * calls OnGUI on each GUI pass with the current selections. OnGUI caches those selections in
 * fields, sets the shared first flag when a selection is new, and opens windows whose callbacks
 * read the fields. Each per-type editor copies the first object's values into text fields only
 * while first is set. It then validates the edits and writes them to every matching object in the
 * selection, and nulls the cached list so the next selection reloads.
 */
using UnityEngine;
using System.Collections.Generic;

public class EditSystemGUI {

	const int PROPERTIES_WINDOW_WIDTH = 400;
	const int PROPERTIES_WINDOW_HEIGHT = 570;
	const int WORLDEDITOR_WINDOW_WIDTH = 500;
	const int WORLDEDITOR_WINDOW_HEIGHT = 50;
	/// <summary>
	/// Shared by all three id-0 windows, so docking or dragging one moves whichever of them is
	/// shown.
	/// </summary>
	private Rect windowRect = new Rect(Screen.width - PROPERTIES_WINDOW_WIDTH, 0, PROPERTIES_WINDOW_WIDTH, PROPERTIES_WINDOW_HEIGHT);
	private GUIStyle listStyle = new GUIStyle();

	private List<GalObjectManager> galObjects;
	int galObjectsCount;
	private List<StarManager> stars;
	int starsCount;
	private MessageDialogManager mdm;
	
	
	/// <summary>
	/// OnGUI sets this when the cached list is null or its count changed. The editors reload their
	/// text fields from the selection only while it is true.
	/// </summary>
	bool first;
	bool started;
	
	string mapToDelete;
	
	string createWorldNameText = "UNSET";
	string createWorldWidthText = "128";
	string createWorldHeightText = "84";
	Vector2 worldEditorScrollPos = Vector2.zero;
	
	string sunRadiusTEXT = string.Empty;
	string sunCurrentRadiusTEXT = string.Empty;
	/// <summary>
	/// Slider position on the 0–1535 range that is passed to BrightColor.
	/// </summary>
	float sunColor = 1535;
	float sunCurrentColor = 1535;
	
	string planetNameTEXT = string.Empty;
	string planetCurrentNameTEXT = string.Empty;
	string planetImageTEXT = string.Empty;
	string planetCurrentImageTEXT = string.Empty;
	string planetRadiusTEXT = string.Empty; 
	string planetCurrentRadiusTEXT = string.Empty;
	string planetGUIDTEXT = string.Empty;
	string planetCurrentGUIDTEXT = string.Empty;
	PlanetManager planetToDelete;
	
	string starNameTEXT = string.Empty;
	string starCurrentNameTEXT = string.Empty;
	string starGUIDTEXT = string.Empty;
	string starCurrentGUIDTEXT = string.Empty;
	

	// Use this for initialization
	void Start () {
		// Style setup
		listStyle.normal.textColor = Color.white; 
		listStyle.onHover.background = listStyle.hover.background = new Texture2D(2, 2);
		listStyle.padding.left = listStyle.padding.right = listStyle.padding.top = listStyle.padding.bottom = 4;
		
		// The class is not a MonoBehaviour, so OnGUI checks this flag and calls Start itself on
		// first use.
		started = true;
	}
	
	public void OnGUI(List<GalObjectManager> galObjects, List<StarManager> stars, MessageDialogManager mdm, bool showWorldEditorDialog)
	{
		// make sure the gui is setup
		if(!started)
		{
			Start();
		}
		
		// Pulls the window back on screen when the screen is now narrower than its last docked or
		// dragged position.
		if(windowRect.x > Screen.width - PROPERTIES_WINDOW_WIDTH)
		{
			windowRect.x = Screen.width - PROPERTIES_WINDOW_WIDTH;
		}
		
		if(showWorldEditorDialog)
		{
	 		// Centred on screen. While this dialog is shown, none of the property windows are
	 		// drawn.
	 		GUILayout.Window(1, new Rect((int)Screen.width/2 - WORLDEDITOR_WINDOW_WIDTH/2, (int)Screen.height/2 - WORLDEDITOR_WINDOW_HEIGHT/2, WORLDEDITOR_WINDOW_WIDTH, WORLDEDITOR_WINDOW_HEIGHT), DoWorldEditorWindow, "World Editor", GalManager.instance.skin.GetStyle("PropertyWindow"));
		}
		else
		{	
			// determine if there is anything selected
	 		if((galObjects == null) || (galObjects.Count == 0))
	 		{
				galObjectsCount = 0;
			}
			else
	 		{
	 			// if so, determine if this list has been selected before
				if((this.galObjects == null) || (galObjectsCount != galObjects.Count))
				{
					// if this is the first time this list has ever been selected -> set selection behavior accordingly
					first = true;
				}
				else
				{
					// this is a item that is already selected
					first = false;
				}
				this.galObjects = galObjects;
				galObjectsCount = this.galObjects.Count;
				windowRect = GUILayout.Window(0, windowRect, DoPropertiesWindow, "Properties", GalManager.instance.skin.GetStyle("PropertyWindow"));
			}
	
			
			// determine if there is anything selected
	 		if((stars == null) || (stars.Count == 0))
	 		{
				starsCount = 0;
			}
			else
	 		{
	 			// if so, determine if this list has been selected before
				if((this.stars == null) || (starsCount != stars.Count))
				{
					// if this is the first time this list has ever been selected -> set selection behavior accordingly
					first = true;
				}
				else
				{
					// this is a item that is already selected
					first = false;
				}
				this.stars = stars;
				starsCount = this.stars.Count;
				windowRect = GUILayout.Window(0, windowRect, DoStarsPropertiesWindow, "Properties", GalManager.instance.skin.GetStyle("PropertyWindow"));
			}
			
			this.mdm = mdm;
			if(mdm != null)
			{
				windowRect = GUILayout.Window(0, windowRect, DoConversationWindow, "Conversation", GalManager.instance.skin.GetStyle("PropertyWindow"));
			}
		}
	}
	
	// Draws the world creation fields
	
	void DoWorldEditorWindow(int windowID)
	{
		// The close button is drawn at a fixed rectangle in the title area, outside the layout
		// flow.
		if(GUI.Button(new Rect(WORLDEDITOR_WINDOW_WIDTH-29, 0, 29, 18), "X"))
		{
			GalManager.instance.showWorldEditorDialog = false;
		}
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Name", GUILayout.Width(40));
		createWorldNameText = GUILayout.TextField(createWorldNameText, GUILayout.Width(150));
		GUILayout.Space(30);
		GUILayout.Label("Size:", GUILayout.Width(30));
		createWorldWidthText = GUILayout.TextField(createWorldWidthText, GUILayout.Width(40));
		GUILayout.Label("X", GUILayout.Width(10));
		createWorldHeightText = GUILayout.TextField(createWorldHeightText, GUILayout.Width(40));
		
		if(GUILayout.Button("CREATE"))
		{
			int width, height;
			// Any parse failure resets both sizes to the 128 × 84 default, even if only the height
			// failed to parse.
			try {
				width = int.Parse(createWorldWidthText);
				height = int.Parse(createWorldHeightText);
			}catch (System.Exception) {
				width = 128;
				height = 84;
			}
			// Clamps both sizes to 20–250, so 300 × 10 becomes 250 × 20. The clamped values are
			// then written back into the text fields.
			if(width > 250){ width = 250; }
			if(width < 20){ width = 20; }
			if(height > 250){ height = 250; }
			if(height < 20){ height = 20; }
			createWorldWidthText = width.ToString();
			createWorldHeightText = height.ToString();
			string worldPath = FileManager.CreateWorldEditorDirectory(createWorldNameText);
			// The game space size changes only when a non-null path comes back from directory
			// creation.
			if(worldPath != null)
			{
				GameSpace.GAMESPACE_WIDTH = width;
				GameSpace.GAMESPACE_HEIGHT = height;
			}
		}
		
		GUILayout.EndHorizontal();
	}
	
	// Draws the details of the selected game object
	
	void DoPropertiesWindow(int windowID)
	{
		// Only the top 20-pixel strip works as a drag handle, which leaves the fields below
		// clickable.
		GUI.DragWindow(new Rect(0, 0, 10000, 20));

		
		// The first selected object's GameObject name picks the editor. Any name other than Sun or
		// Planet shows only the dock and close buttons.
		string name = galObjects[0].gameObject.name;
		
		
		
		
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("<-- Dock Left"))
		{
			windowRect.x = 0;
			windowRect.y = 0;
			windowRect.width = PROPERTIES_WINDOW_WIDTH;
			windowRect.height = PROPERTIES_WINDOW_HEIGHT;
		}
		if(GUILayout.Button("Dock Right -->"))
		{
			windowRect.x = Screen.width - PROPERTIES_WINDOW_WIDTH;
			windowRect.y = 0;
			windowRect.width = PROPERTIES_WINDOW_WIDTH;
			windowRect.height = PROPERTIES_WINDOW_HEIGHT;
		}
		GUILayout.EndHorizontal();
		
		
		
		bool apply = false;
		// The close buttons sit in a fixed area along the bottom 20 pixels, separate from the
		// fields laid out above.
		GUILayout.BeginArea(new Rect(0, PROPERTIES_WINDOW_HEIGHT - 20, PROPERTIES_WINDOW_WIDTH, 20));
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("APPLY & CLOSE"))
		{
			apply = true;
		}
		if(GUILayout.Button("CANCEL & CLOSE"))
		{
			GalManager.instance.ClearSelectedGalObjects();
			// Closes the open layout groups before the early return so the Begin and End calls
			// stay balanced.
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
			return;
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		
		// FIELDS FOR COMPLEX SINGLE SELECT \\
		if(name.Equals("Sun"))
		{
			// apply is passed down so the editor validates and writes its fields in this same
			// pass, before the selection is cleared below.
			DoSun(apply);
		}
		else if(name.Equals("Planet"))
		{
			DoPlanet(apply);
		}
		
		
		// If applied, clear select
		
		if(apply)
		{
			GalManager.instance.ClearSelectedGalObjects();
		}
	}
	
	// Draws the details of the selected stars
	
	void DoStarsPropertiesWindow(int windowID)
	{
		GUI.DragWindow(new Rect(0, 0, 10000, 20));

		
		// Same layout as DoPropertiesWindow but for the star selection. The names Star and
		// Wormhole share one editor.
		string name = stars[0].gameObject.name;
		
		
		
		
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("<-- Dock Left"))
		{
			windowRect.x = 0;
			windowRect.y = 0;
			windowRect.width = PROPERTIES_WINDOW_WIDTH;
			windowRect.height = PROPERTIES_WINDOW_HEIGHT;
		}
		if(GUILayout.Button("Dock Right -->"))
		{
			windowRect.x = Screen.width - PROPERTIES_WINDOW_WIDTH;
			windowRect.y = 0;
			windowRect.width = PROPERTIES_WINDOW_WIDTH;
			windowRect.height = PROPERTIES_WINDOW_HEIGHT;
		}
		GUILayout.EndHorizontal();
		
		
		
		bool apply = false;
		GUILayout.BeginArea(new Rect(0, PROPERTIES_WINDOW_HEIGHT - 20, PROPERTIES_WINDOW_WIDTH, 20));
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("APPLY & CLOSE"))
		{
			apply = true;
		}
		if(GUILayout.Button("CANCEL & CLOSE"))
		{
			GalManager.instance.ClearSelectedStars();
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
			return;
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		
		// FIELDS FOR COMPLEX SINGLE SELECT \\
		if(name.Equals("Star") || name.Equals("Wormhole"))
		{
			DoStar(apply);
		}
		
		
		// If applied, clear select
		
		if(apply)
		{
			GalManager.instance.ClearSelectedStars();
		}
	}
	
	// Draws fields for editing the suns properties
	
	void DoSun(bool apply)
	{
		
		// Sets current values
		
		if(first)
		{
			// The cast assumes the first object is a GalSunManager. The values captured here are
			// also the fallback when validation rejects input.
			GalObjectManager gom = galObjects[0];
			sunRadiusTEXT = ((GalSunManager)gom).radius.ToString();
			sunCurrentRadiusTEXT = sunRadiusTEXT;
			
			sunColor = BrightColor.GetValue(((GalSunManager)gom).sunColor);
			sunCurrentColor = sunColor;
		}
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Radius", GUILayout.Width(150));
		sunRadiusTEXT = GUILayout.TextField(sunRadiusTEXT);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Color", GUILayout.Width(150));
		// The colour strip is drawn at a fixed pixel position in the window rather than by layout,
		// so it does not follow changes to the rows above.
		GUI.DrawTexture(new Rect(165, 80, 200, 12), GalManager.instance.brightColorTexture, ScaleMode.ScaleToFit, true, 1000f/60);
		sunColor = GUILayout.HorizontalSlider(sunColor, 0, 1535, GUILayout.Width(202));
		GUILayout.EndHorizontal();
		
		// Applies changes in the text boxes
		
		if(apply || GUILayout.Button("Apply"))
		{
			// Radius is clamped to 20–60, so "75" becomes "60". Non-numeric text reverts to the
			// radius loaded when the selection was new.
			ValidateInt(ref sunRadiusTEXT, sunCurrentRadiusTEXT, 20, 60);
			ValidateFloat(ref sunColor, sunCurrentColor, 0, 1535);
			
			// Every sun in the selection gets the same radius and colour, not only the first one
			// whose values were shown.
			foreach(GalObjectManager og in galObjects)
			{
				if(og is GalSunManager)
				{
					(og as GalSunManager).radius = int.Parse(sunRadiusTEXT);
					(og as GalSunManager).sunColor = BrightColor.GetColor((int)sunColor);
				}
			}
			// Clearing the cache makes OnGUI treat the next selection as new, which reloads the
			// fields.
			galObjects = null;
		}
	}
	
	// Draws fields for editing the planets properties
	
	void DoPlanet(bool apply)
	{
		
		// Sets current values
		
		if(first)
		{
			GalObjectManager gom = galObjects[0];
			planetNameTEXT = (gom as PlanetManager).planetName;
			planetCurrentNameTEXT = planetNameTEXT;
			// The GUID is shown in a text field, but the return value is discarded, so edits to it
			// never stick.
			planetImageTEXT = (gom as PlanetManager).planetImage.ToString();
			planetCurrentImageTEXT = planetImageTEXT;
			planetRadiusTEXT = (gom as PlanetManager).radius.ToString();
			planetCurrentRadiusTEXT = planetRadiusTEXT;
			planetGUIDTEXT = (gom as PlanetManager).GUID.ToString();
			planetCurrentGUIDTEXT = planetGUIDTEXT;
		}
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Name", GUILayout.Width(150));
		planetNameTEXT = GUILayout.TextField(planetNameTEXT);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Image", GUILayout.Width(150));
		planetImageTEXT = GUILayout.TextField(planetImageTEXT);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Radius", GUILayout.Width(150));
		planetRadiusTEXT = GUILayout.TextField(planetRadiusTEXT);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("DEV GUID", GUILayout.Width(150));
		GUILayout.TextField(planetGUIDTEXT);
		GUILayout.EndHorizontal();
		
		// Deletion takes two steps. Delete stores the planet; OK then clears the selection,
		// deletes it and drops the caches, while Cancel only forgets it.
		if(planetToDelete == null)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Delete Planet", GUILayout.Width(150));
			if(GUILayout.Button("Delete"))
			{
				planetToDelete = galObjects[0] as PlanetManager;
			}
			GUILayout.EndHorizontal();
		}
		else
		{
			GUILayout.BeginVertical(GalManager.instance.skin.GetStyle("box"));
			GUILayout.Label("Confirm Deletion:", GalManager.instance.skin.GetStyle("ConfirmLabel"));
			GUILayout.Label("Planet will be delete as well as all auto saves and save slots!");
			GUILayout.Label(planetNameTEXT);
			GUILayout.BeginHorizontal();
			if(GUILayout.Button("OK"))
			{
				GalManager.instance.ClearSelectedGalObjects();
				SystemManager.instance.DeletePlanet(planetToDelete);
				planetToDelete = null;
				galObjects = null;
			}
			if(GUILayout.Button("Cancel"))
			{
				planetToDelete = null;
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}
		
		// Applies changes in the text boxes
		
		if(apply || GUILayout.Button("Apply"))
		{
			// The image index is clamped to 0–31 and the radius to 5–100. Unparseable text reverts
			// to the loaded values.
			ValidateInt(ref planetImageTEXT, planetCurrentImageTEXT, 0, 31);
			ValidateInt(ref planetRadiusTEXT, planetCurrentRadiusTEXT, 5, 100);
			
			foreach(GalObjectManager og in galObjects)
			{
				if(og is PlanetManager)
				{
					(og as PlanetManager).planetName = planetNameTEXT;
					(og as PlanetManager).planetImage = int.Parse(planetImageTEXT);
					(og as PlanetManager).radius = int.Parse(planetRadiusTEXT);
				}
			}
			galObjects = null;
		}
	}
	
	// Draws fields for editing the stars properties
	
	void DoStar(bool apply)
	{
		
		// Sets current values
		
		if(first)
		{
			StarManager sm = stars[0];
			starNameTEXT = sm.starName;
			starCurrentNameTEXT = starNameTEXT;
			starGUIDTEXT = sm.GUID.ToString();
			starCurrentGUIDTEXT = starGUIDTEXT;
		}
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Name", GUILayout.Width(150));
		starNameTEXT = GUILayout.TextField(starNameTEXT);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("DEV GUID", GUILayout.Width(150));
		// Unlike the planet editor, the star GUID here is editable. Like the name, it is written
		// back without validation.
		starGUIDTEXT = GUILayout.TextField(starGUIDTEXT);
		GUILayout.EndHorizontal();
		
		// Applies changes in the text boxes
		
		if(apply || GUILayout.Button("Apply"))
		{			
			// The same name and GUID are written to every selected star.
			foreach(StarManager og in stars)
			{
				if(og is StarManager)
				{
					(og as StarManager).starName = starNameTEXT;
					(og as StarManager).GUID = starGUIDTEXT;
				}
			}
			stars = null;
		}
	}
	
	void DoConversationWindow(int windowID)
	{
		GUI.DragWindow(new Rect(0, 0, 10000, 20));
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("<-- Dock Left"))
		{
			windowRect.x = 0;
			windowRect.y = 0;
			windowRect.width = PROPERTIES_WINDOW_WIDTH;
			windowRect.height = PROPERTIES_WINDOW_HEIGHT;
		}
		if(GUILayout.Button("Dock Right -->"))
		{
			windowRect.x = Screen.width - PROPERTIES_WINDOW_WIDTH;
			windowRect.y = 0;
			windowRect.width = PROPERTIES_WINDOW_WIDTH;
			windowRect.height = PROPERTIES_WINDOW_HEIGHT;
		}
		GUILayout.EndHorizontal();
		
		// When ShowEditGUI returns true, GalManager's reference to the message dialog manager is
		// cleared.
		if(mdm.ShowEditGUI(PROPERTIES_WINDOW_WIDTH, PROPERTIES_WINDOW_HEIGHT, true))
		{
			GalManager.instance.ClearMessageDialogManagerReference();
		}
	}
	
	/// <summary>
	/// Leaves s unchanged when it parses and lies within [min, max]. Otherwise s becomes originalS
	/// if it cannot be parsed, or the bound it crossed: with min 5, "2" becomes "5".
	/// </summary>
	void ValidateInt(ref string s, string originalS, int min, int max)
	{
		int i;
		bool parse = int.TryParse(s, out i);
		if(!parse)
		{
			s = originalS;
		}
		else if(i < min)
		{
			s = min.ToString();
		}
		else if(i > max)
		{
			s = max.ToString();
		}
	}
	
	/// <summary>
	/// Float-text version of ValidateInt, with the same revert-or-clamp rules.
	/// </summary>
	void ValidateFloat(ref string s, string originalS, float min, float max)
	{
		float i;
		bool parse = float.TryParse(s, out i);
		if(!parse)
		{
			s = originalS;
		}
		else if(i < min)
		{
			s = min.ToString();
		}
		else if(i > max)
		{
			s = max.ToString();
		}
	}
	
	/// <summary>
	/// Only clamps the value to [min, max]. A value already in range is left as it is.
	/// </summary>
	void ValidateFloat(ref float s, float originalS, float min, float max)
	{
		if(s < min)
		{
			s = min;
		}
		else if(s > max)
		{
			s = max;
		}
	}
}
