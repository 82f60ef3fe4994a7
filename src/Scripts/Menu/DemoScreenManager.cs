/*
 * Runs the end-of-demo screen. Awake makes sure an AudioController object exists, and Start sets
 * the frame rate and music. FixedUpdate counts fixed steps and spawns one line of text at each of
 * ten set counts. ShowText instantiates the preludeText prefab and passes the colour and fade
 * settings to its SetColor component.
 */
using UnityEngine;

public class DemoScreenManager : MonoBehaviour {

	public GameObject preludeText;
	public GameObject continueButton;
	public GameObject galaxy;
	public GameObject audioControllerRef;

	private float fadeRate = 0.1f;
	private float scale = 0.7f;


	int updateCount = 0;
	private int standardDelay = 360;
	private int padTime = 50;

	private GameObject t1;
	private GameObject t2;

	void Awake(){
		//Instantiate Audio Controller
		if(!GameObject.Find("AudioController")){
			GameObject audioController = (GameObject)Instantiate(audioControllerRef);
			// Renamed because Instantiate appends (Clone) to the name, which would make the Find
			// above miss this object next time and create a second controller.
			audioController.name = "AudioController";
		}
	}

	// Use this for initialization
	void Start () {
		Application.targetFrameRate = 30;
		AudioController.PlayMusic("Thunder Dreams");
	}

	void FixedUpdate () {

		// Lines appear at step counts 30 and 60, then every 45 steps from 105 to 420; each count
		// matches only once because updateCount only grows.
		int delay = 30;
		if (updateCount == delay){
			// Lines move down the screen from y 24 to y -12 and brighten from 0.76 grey to white.
			// A fadeDelay of 999999 keeps every line out of the -1 branch in ShowText.
			ShowText("The demo is complete...", 0, 24, 0.05f, 999999, 0.03f, 1.0f, new Color(0.76f,0.76f,0.76f), TextAnchor.MiddleCenter);
		}
			else if(updateCount == delay + 30){
			ShowText("But your journey has just begun!", 0,21, .05f, 999999, .03f, 1.0f, new Color(0.76f,0.76f,0.76f), TextAnchor.MiddleCenter);
			
		}
			else if((updateCount == delay + 45 + 30)){
			ShowText("The game continues with:", 0,15, 0.05f, 999999, .03f, 1f, new Color(0.84f,0.84f,0.84f), TextAnchor.MiddleCenter);
	
		}
		else if((updateCount == delay + 45 + 45 + 30)){
			ShowText("More tech, more story,", 0, 12, .05f, 999999, .03f, 1.0f , new Color(0.84f,0.84f,0.84f), TextAnchor.MiddleCenter);
		}
		else if((updateCount == delay + 45 + 45 + 45 + 30)){
			ShowText("more enemies, more awesome.", 0, 9, .05f, 999999, .03f, 1.0f, new Color(0.84f,0.84f,0.84f), TextAnchor.MiddleCenter);
		}
		else if(updateCount == delay + 45 + 45 + 45 + 45 + 30){
			ShowText("Missions you can't even imagine await.", 0, 3, .05f, 999999,.03f, 1.0f, new Color(0.92f,0.92f,0.92f), TextAnchor.MiddleCenter);
		}
		else if(updateCount == delay + 45 + 45 + 45 + 45 + 45 + 30){
			ShowText("Play thousands of worlds", 0, 0, 0.05f, 999999, .03f, 1.0f, new Color(0.92f,0.92f,0.92f), TextAnchor.MiddleCenter);
		}
		else if(updateCount == delay + 45 + 45 + 45 + 45 + 45 + 45 + 30){
			ShowText("or make your own with the editor!", 0, -3, .05f, 999999, .03f, 1.0f, new Color(0.92f,0.92f,0.92f), TextAnchor.MiddleCenter);
		}

		else if(updateCount == delay + 45 + 45 + 45 + 45 + 45 + 45 + 45 + 30){
			ShowText("Don't delay, the fate of our universe", 0, -9, .05f, 999999, .03f, 1.0f, new Color(1.00f,1.00f,1.00f), TextAnchor.MiddleCenter);
		}
		
		else if(updateCount == delay + 45 + 45 + 45 + 45 + 45 + 45 + 45 +45 + 30){
			ShowText("is in your capable hands!", 0, -12, .05f, 999999, .03f, 1.0f, new Color(1.00f,1.00f,1.00f), TextAnchor.MiddleCenter);
		}
		updateCount ++;
	}

	/// <summary>
	/// Creates one text object at (x, y, -10) with the given scale, colour, anchor and fade
	/// settings, and returns it.
	/// </summary>
	private GameObject ShowText(string text, float x, float y, float fadeInRate, int fadeDelay,  float fadeRate, float scale, Color color, TextAnchor anchor = TextAnchor.MiddleCenter){
		GameObject textObject = (GameObject)Instantiate(preludeText);
		textObject.GetComponent<TextMesh>().anchor = anchor;
		textObject.transform.localPosition = new Vector3(x,y,-10);
		textObject.transform.localScale = new Vector3(scale,scale,1);
		textObject.GetComponent<SetColor>().color = color;
		// A fadeDelay of -1 sets the material to full alpha straight away, using the RGB just
		// given to SetColor.
		if(fadeDelay == -1){
			Color oldColor = textObject.GetComponent<SetColor>().color;
			textObject.transform.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(oldColor.r, oldColor.g, oldColor.b, 1f));
		}
		textObject.GetComponent<TextMesh>().text = text;
		textObject.GetComponent<SetColor>().fadeInRate = fadeInRate;
		textObject.GetComponent<SetColor>().fadeDelay = fadeDelay;
		textObject.GetComponent<SetColor>().fadeRate = fadeRate;
		return textObject;
	}

	
}
