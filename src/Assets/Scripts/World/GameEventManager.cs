/*
 * Turns game events into tag widgets under the UI event panel. The typed ShowEvent maps an event
 * type and unit name to a color, icon and two text lines; the general ShowEvent then either
 * creates a tag at once or queues it when ten are already visible. Tags get increasing tagIDs and
 * stay sorted by them, and PlaceTags stacks them downward each frame, toggles the close-all button
 * and updates the queued-count label. When a widget reports back through RemoveTag, the oldest
 * queued tag takes its freed slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages creation and access of GameEventWidgetManager objects which provide timed information tags
/// used to convey information primarily about objects outside the camera frustum.
/// </summary>
public class GameEventManager : MonoBehaviour
{
	/// <summary>
	/// Vertical spacing between stacked tags, in panel units.
	/// </summary>
	private const float SLOTHEIGHT = 30f;
	
	/// <summary>
	/// Static, so every GameEventManager draws IDs from one increasing counter.
	/// </summary>
	private static int tagID;
	
	/// <summary>
	/// -1 never equals a real queue count, so the first PlaceTags always sets the label.
	/// </summary>
	private int lastTagQueueCount = -1;
	private List< GameEventWidgetManager > tags = new List< GameEventWidgetManager >();
	private Queue<TagData> tagQueue = new Queue< TagData >();
	
	/// <summary>
	/// gewmPrefab must carry a GameEventWidgetManager; gewlPrefab is handed to that widget's
	/// SetLine.
	/// </summary>
	public GameObject gewmPrefab;
	public GameObject gewlPrefab;
	
	private Transform eventPanel;
	private UILabel tagQueueLabel;
	private UIButton tagCloseAllButton;

	public enum GAME_EVENT { LOST, DEPLETED, DESTROYED, INFO };

	void Update()
	{
		PlaceTags();
	}

	public void ShowEvent( GAME_EVENT eventType, string unit, Vector2 targetLocation )
	{
		Color color;
		Color textColor = Color.white;
		string icon = string.Empty;
		string line1 = string.Empty;

		string line2;

		if( eventType == GAME_EVENT.LOST )
		{
			color = GameEventWidgetManager.RED;
			line2 = "Lost!";
		}
		else if( eventType == GAME_EVENT.DESTROYED )
		{
			color = GameEventWidgetManager.CYAN;
			line2 = "Destroyed!";
		}
		else if( eventType == GAME_EVENT.DEPLETED )
		{
			color = GameEventWidgetManager.YELLOW;
			line2 = "Depleted";
		}
		else if( eventType == GAME_EVENT.INFO )
		{
			color = GameEventWidgetManager.GRAY;
			line2 = "Soon!";
		}
		else
		{
			color = GameEventWidgetManager.GRAY;
			line2 = string.Empty;
		}
		
		// set tag's icon to sprite indexes & line1 to unit/ore names.
		if( eventType == GAME_EVENT.LOST )
		{
			// Unit names not listed leave icon and line1 empty, and the tag is still shown with
			// just the second line.
			if( unit == UnitSettings.UNIT_COLLECTOR ) { icon = "Collector"; line1 = "Collector"; }
			else if( unit == UnitSettings.UNIT_RELAY ) { icon = "Relay"; line1 = "Relay"; }
			else if( unit == UnitSettings.UNIT_REACTOR ) { icon = "Reactor"; line1 = "Reactor"; }
			else if( unit == UnitSettings.UNIT_SHIELD ) { icon = "Shield"; line1 = "Shield"; }
			else if( unit == UnitSettings.UNIT_OREMINE ) { icon = "OreMine"; line1 = "Ore Mine"; }
			else if( unit == UnitSettings.UNIT_SIPHON ) { icon = "Siphon"; line1 = "Siphon"; }
			else if( unit == UnitSettings.UNIT_TERP ) { icon = "Terp"; line1 = "Terp"; }
			else if( unit == UnitSettings.UNIT_GUPPYPAD ) { icon = "Guppy"; line1 = "Guppy"; }
			else if( unit == UnitSettings.UNIT_PULSECANNON ) { icon = "PulseCannon"; line1 = "Pulse Cannon"; }
			else if( unit == UnitSettings.UNIT_MORTAR ) { icon = "Mortar"; line1 = "Mortar"; }
			else if( unit == UnitSettings.UNIT_STRAFERPAD ) { icon = "Strafer"; line1 = "Strafer"; }
			else if( unit == UnitSettings.UNIT_BOMBERPAD ) { icon = "Bomber"; line1 = "Bomber"; }
			else if( unit == UnitSettings.UNIT_NULLIFIER ) { icon = "Nullifier"; line1 = "Nullifier"; }
			else if( unit == UnitSettings.UNIT_SPRAYER ) { icon = "Sprayer"; line1 = "Sprayer"; }
			else if( unit == UnitSettings.UNIT_BEAM ) { icon = "Beam"; line1 = "Beam"; }
			else if( unit == UnitSettings.UNIT_SNIPER ) { icon = "Sniper"; line1 = "Sniper"; }
			else if( unit == UnitSettings.UNIT_NUMEN ) { icon = "Forge"; line1 = "Forge"; }
			else if( unit == UnitSettings.UNIT_BERTHA ) { icon = "Bertha"; line1 = "Bertha"; }
			else if( unit == UnitSettings.UNIT_THOR ) { icon = "Thor"; line1 = "Thor"; }
		}
		else if( eventType == GAME_EVENT.DEPLETED )
		{
			if( unit == UnitSettings.UNIT_SIPHON ) { icon = "Siphon"; line1 = "Siphon"; }
		}
		else if( eventType == GAME_EVENT.DESTROYED )
		{
			if( unit == UnitSettings.UNIT_EMITTER ) { icon = "Emitter"; line1 = "Emitter"; }
			else if( unit == UnitSettings.UNIT_SPORETOWER ) { icon = "SporeTower"; line1 = "Spore Tower"; }
			else if( unit == UnitSettings.UNIT_RUNNERNEST ) { icon = "RunnerNest"; line1 = "Runner Nest"; }
	 		else if( unit == UnitSettings.UNIT_AIREXCLUSION ) { icon = "AETower"; line1 = "AE Tower"; }
			else if( unit == UnitSettings.UNIT_INHIBITOR ) { icon = "Inhibitor"; line1 = "Inhibitor"; }
		}
		else if( eventType == GAME_EVENT.INFO )
		{
			if( unit == UnitSettings.UNIT_SPORETOWER ) { icon = "SporeTower"; line1 = "Spore Tower"; }
		}
		
		ShowEvent( color, textColor, icon, line1, line2, targetLocation );
	}

	public void ShowEvent( Color backgroundColor, Color textColor, string icon, string line1, string line2, Vector2 targetLocation )
	{
		// With tags turned off, events are dropped, not queued.
		if (GameSettings.noTags)
			return;

		// The panel is looked up once, on first use, and cached.
		if( eventPanel == null )
			eventPanel = UberFind.Find( "UI Root (2D)", "EventPanel" ).transform;
		// At most 10 tags show at once; later ones wait in tagQueue in arrival order.
		if( tags.Count < 10 )
		{
			CreateTag( backgroundColor, textColor, icon, line1, line2, targetLocation );
			// Placing immediately puts the new tag in its slot without waiting for the next
			// Update.
			PlaceTags();
		}
		else
			tagQueue.Enqueue( new TagData( backgroundColor, textColor, icon, line1, line2, targetLocation ) );
	}
	
	private void CreateTag( Color backgroundColor, Color textColor, string icon, string line1, string line2, Vector2 targetLocation )
	{
		GameObject newTagGO = (GameObject)GameObject.Instantiate( gewmPrefab, new Vector3( 0f, 0f, 0f ), Quaternion.identity );
		GameEventWidgetManager gewm = newTagGO.GetComponent< GameEventWidgetManager >();

		newTagGO.transform.parent = eventPanel;
		newTagGO.transform.localScale = new Vector3( 1f, 1f, 1f );
		
		gewm.SetLine( gewlPrefab, targetLocation );
		gewm.SetTag( backgroundColor, textColor, icon, line1, line2 );
		// IDs grow with creation order, so sorting by them keeps the oldest tag first.
		gewm.tagID = tagID;
		
		tagID ++;
		tags.Add( gewm );
		
		SortTags(); // likely unneeded
	}
	
	private void SortTags() // ensures that the list is sorted by date
	{
		tags.Sort( delegate( GameEventWidgetManager t1, GameEventWidgetManager t2 )
		{
			// Ascending tagID puts the oldest tag at index 0, the top slot.
			return t1.tagID.CompareTo( t2.tagID );
		} );
	}
	
	public void PlaceTags() // places tags near the bottom of the screen in order of their creation
	{
		// place all tags so they don't overlap
		int i = 0;
		foreach( GameEventWidgetManager gewm in tags )
		{
			// Slot i sits at y = -18 - 30i, so the tenth tag (i = 9) lands at -288.
			gewm.transform.localPosition = new Vector3( 0f, -18 - i * SLOTHEIGHT, 0f );
			i ++;
		}
		
		// show/hide the clear all tags button
		if( tagCloseAllButton == null )
			tagCloseAllButton = UberFind.Find( "UI Root (2D)", "GameEventMessageCloseButton" ).GetComponent<UIButton>();
		// The active state is only touched when it differs from what the tag count calls for.
		if( tags.Count > 0 && !tagCloseAllButton.gameObject.activeSelf )
			tagCloseAllButton.gameObject.SetActive( true );
		else if( tags.Count == 0 && tagCloseAllButton.gameObject.activeSelf )
			tagCloseAllButton.gameObject.SetActive( false );
		
		// show/hide queue count label
		int queueCount = tagQueue.Count;
		// The label text is rebuilt only when the queue length differs from the last one shown.
		if( queueCount != lastTagQueueCount ) // only do graphics work if the queue changed
		{
			lastTagQueueCount = queueCount;
			
			if( tagQueueLabel == null )
				tagQueueLabel = UberFind.Find( "UI Root (2D)", "GameEventQueuedMessageLabel" ).GetComponent<UILabel>();
			if( queueCount == 0 )
				tagQueueLabel.text = "";
			else
				tagQueueLabel.text = tagQueue.Count + " More Messages";
		}
	}
	
	public void RemoveTag( GameEventWidgetManager gewm ) // callback for when a tag times out
	{
		// Widgets that are not in the list are ignored. A freed slot is refilled from the queue at
		// once; the new tag has the highest ID, so it lands last without sorting again. The widget
		// itself is not destroyed here.
		int gewmIndex = tags.IndexOf( gewm );
		if( gewmIndex >= 0 )
		{
			tags.RemoveAt( gewmIndex );
			if( tagQueue.Count > 0 ) // pull from queue
			{
				TagData data = tagQueue.Dequeue();
				CreateTag( data.backgroundColor, data.textColor, data.icon, data.line1, data.line2, data.targetLocation );
			}
			else
				SortTags();
		}
	}
	
	public void RemoveAllVisibleTags()
	{
		// Iterates over a copy so tags can change while the widgets are dismissed.
		GameEventWidgetManager[] tagsToClear = tags.ToArray();
		foreach( GameEventWidgetManager gewm in tagsToClear )
			gewm.Dismiss();
	}

	// stores game event message data that is waiting to be shown
	private class TagData { public Color backgroundColor;
		/// <summary>
		/// Holds every argument of the general ShowEvent so CreateTag can rebuild the tag exactly
		/// once a slot frees up.
		/// </summary>
		public Color textColor;
		public string icon;
		public string line1;
		public string line2;
		public Vector2 targetLocation; public TagData(Color backgroundColor, Color textColor, string icon, string line1, string line2, Vector2 targetLocation) { this.backgroundColor = backgroundColor; this.textColor = textColor; this.icon = icon; this.line1 = line1; this.line2 = line2; this.targetLocation = targetLocation; } }
}
