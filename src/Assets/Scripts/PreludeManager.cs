/*
 * Plays a timed intro sequence by counting physics ticks: FixedUpdate compares a tick counter
 * against fixed tick values to spawn text objects, enlarge the title, and finally enable a button.
 * On every tick it also moves a galaxy object toward z = 0 and shifts its tint toward blue. Awake
 * makes sure an object named AudioController exists before Start calls AudioController to play
 * music. ShowText clones the text prefab, places and scales the clone, and passes fade timing to
 * the clone's SetColor component.
 */
using UnityEngine;

public class PreludeManager : MonoBehaviour {
	public GameObject preludeText;
	public GameObject awakenButton;
	public GameObject galaxy;
	float fadeRate = 0.1f;
	float scale = 0.7f;
	/// <summary>
	/// Story blocks are spaced standardDelay + padTime = 410 ticks apart, so each block starts
	/// after the previous one's 360-tick delay plus a 50-tick gap.
	/// </summary>
	int standardDelay = 360;
	int padTime = 50;
	/// <summary>
	/// Ticks since the scene started. It is incremented at the end of FixedUpdate, so the first
	/// tick sees 0.
	/// </summary>
	int updateCount;
	public GameObject audioControllerRef;
	/// <summary>
	/// Assigned at tick 840 and then scaled during ticks 1000 to 1099, so that scaling depends on
	/// the tick-840 branch having run first.
	/// </summary>
	GameObject t1, t2;

	// Use this for initialization
	void Awake() {
		// The controller is created only if no object with that name exists, so loading this scene
		// again does not add a second one.
		if(!GameObject.Find("AudioController")) {
			GameObject go = (GameObject) Instantiate(audioControllerRef);
			go.name = "AudioController";
		}
	}

	void Start () {
		Application.targetFrameRate = 30;
		AudioController.PlayMusic("Blue Sizzle");
	}

	void FixedUpdate() {
		int titleDelay = 600;
		int quoteDelay = 60;
		int currentInductionTime = 36;
		// Title events fire at ticks 600, 660 and 840. Each else-if chain runs at most one branch
		// per tick, so two events in the same chain cannot share a tick value.
		if(updateCount == titleDelay) {
			ShowText("DaltaDor", 0, 15, 0.05f, 180, 0.03f, 1.5f);
		}
		else if(updateCount == titleDelay + 60) {
			ShowText("presents", 0, 12, 0.05f, 100, 0.03f, 1.0f);
		}
		else if(updateCount == titleDelay + 240) {
			t1 = ShowText("Creeper World III", 0, 15, 0.05f, 150, 0.011f, 1.5f);
			t2 = ShowText("Arc Eternal", 0, 11, 0.05f, 150, 0.011f, 1f);
		}
		// The window covers ticks 1000 to 1099, so t runs from 0 to 99. Over that range s1 grows
		// from 1.5 to 1.775 and s2 grows from 1 to 1.275.
		if(updateCount >= titleDelay + 240 + 160 && updateCount < titleDelay + 240 + 260){
			int t = updateCount - (titleDelay + 240 + 160);
			float s1 = 1.5f + (t / 360.0f);
			float s2 = 1 + (t / 360.0f);
			t1.transform.localScale = new Vector3(s1, s1, 1);
			t2.transform.localScale = new Vector3(s2, s2, 1);
		}
		if(updateCount == quoteDelay){
			// In each fadeDelay expression the quoteDelay terms cancel. The lines start at ticks
			// 60, 150, 240, 300 and 390 with delays 450, 345, 240, 165 and 60. That gives end
			// points of 510, 495, 480, 465 and 450, so each later line ends 15 ticks earlier.
			ShowText ("The arc of the moral universe is long,", 0, 15f, 0.05f, 450 + quoteDelay - quoteDelay, 0.03f, 1);
		}
		else if(updateCount == quoteDelay + 90) {
			ShowText ("but bends toward justice.", 9.44f, 12, 0.05f, (int)(450 - 15f + quoteDelay - (quoteDelay + 90)), 0.03f, 1);
		}
		else if(updateCount == quoteDelay + 180) {
			ShowText ("Dr. Martin Luther King, Jr.", 19.4f, 9.5f, 0.05f, 450 - 30 + quoteDelay - (quoteDelay + 180), 0.03f, 0.5f);
		}
		else if(updateCount == quoteDelay + 240) {
			ShowText ("20th Century, 1st C.E.", 21.3f, 8, 0.05f, (int) (450 - 45 + quoteDelay - (quoteDelay + 240)), 0.03f, 0.5f);
		}
		else if(updateCount == quoteDelay + 330) {
			ShowText ("-- EARTH --", 21, 6.5f, 0.05f, (int) (450 - 60 + quoteDelay - (quoteDelay + 330)), 0.03f, 0.5f);
		}
		else if(updateCount == quoteDelay + currentInductionTime * 30) {
			ShowText("By the year 13271 in the first Common Era,", 0, 15, 0.05f, standardDelay, fadeRate, scale);
			ShowText("humans had spread into a great galactic empire.", 0, 12, 0.05f, standardDelay, fadeRate, scale);
			ShowText("All they had achieved ended when the Creeper arrived.", 0, 7, 0.05f, standardDelay, fadeRate, scale);
		}
		else if(updateCount == quoteDelay + currentInductionTime * 30 + standardDelay + padTime) {
			ShowText("Thousands of worlds were destroyed by an unknown enemy.", 0, 15, 0.05f, standardDelay, fadeRate, scale);
			ShowText("Yet, a small group of less than 50 thousand humans survived.", 0, 12, 0.05f, standardDelay, fadeRate, scale);
			ShowText("Their impossible journey ended in the destruction of the", 0, 9, 0.05f, standardDelay, fadeRate, scale);
			ShowText("enemy Nexus and the founding of a new, sole human colony.", 0, 6, 0.05f, standardDelay, fadeRate, scale);
		}
		else if(updateCount == quoteDelay + currentInductionTime * 30 + 2 * (standardDelay + padTime)) {
			ShowText("Thirty years later, the enemy returned.", 0, 15, 0.05f, standardDelay, fadeRate, scale);
			ShowText("Yet again humanity held back the darkness.", 0, 12, 0.05f, standardDelay, fadeRate, scale);
			ShowText("A peace that would endure for many millennia was created.", 0, 9, 0.05f, standardDelay, fadeRate, scale);
			ShowText("But like all things crafted by human hands, it was not to last.", 0, 6, 0.05f, standardDelay, fadeRate, scale);
		}
		else if(updateCount == quoteDelay + currentInductionTime * 30 + 3 * (standardDelay + padTime)) {
			ShowText("Again and again the Creeper would return.", 0, 15, 0.05f, standardDelay, fadeRate, scale);
			ShowText("Eons would pass between each culling.", 0, 12, 0.05f, standardDelay, fadeRate, scale);
			ShowText("Empires would rise and fall, each more brilliant than the last.", 0, 9, 0.05f, standardDelay, fadeRate, scale);
			ShowText("But no matter how great humanity became, it would always succumb.", 0, 6, 0.05f, standardDelay, fadeRate, scale);
		}
		else if(updateCount == quoteDelay + currentInductionTime * 30 + 4 * (standardDelay + padTime)) {
			ShowText("Through it all, one man slept.", 0, 15, 0.05f, standardDelay, fadeRate, scale);
			ShowText("His journey on the first great exodus was not to be his last.", 0, 12, 0.05f, standardDelay, fadeRate, scale);
			ShowText("Guarded and watched over for billions of years,", 0, 9, 0.05f, standardDelay, fadeRate, scale);
			ShowText("his time to awaken has come.", 0, 6, 0.05f, standardDelay, fadeRate, scale);
		}
		else if(updateCount == quoteDelay + currentInductionTime * 30 + 5 * (standardDelay + padTime)) {
			int ttime = standardDelay;
			ShowText("Now, when the last of the great human empires has", 0, 15, 0.05f, ttime, 0f, scale);
			ShowText("slipped away into the night...", 0, 12, 0.05f, ttime, 0f, scale);
		}
		else if(updateCount == quoteDelay + currentInductionTime * 30 + 5 * (standardDelay + padTime) + 150) {
			ShowText ("The sleeper awakens.", 0, 6, 0.05f, standardDelay, 0f, 0.8f);
		}
		else if(updateCount == quoteDelay + currentInductionTime * 30 + 5 * (standardDelay + padTime) + 150 + 70) {
			awakenButton.SetActive(true);
		}

		// Move galaxy to simulate FTL
		float g = 25 - 25.0f * (updateCount/3000.0f);
		if(g < 0) g = 0;
		Vector3 v = galaxy.transform.localPosition;
		v.z = g;
		galaxy.transform.localPosition = v;

		// Fade galaxy to reveal background
		float clipRate = updateCount/15000.0f;
		if(clipRate > 1) clipRate = 1.0f;
		clipRate = 1.0f - clipRate;
		Color c = new Color(clipRate, clipRate, 1f, 0.627451f);
		galaxy.transform.GetComponent<MeshRenderer>().material.SetColor("_Color", c);

		updateCount++;
	}

	GameObject ShowText(string text, float x, float y, float fadeInRate, int fadeDelay, float fadeRate, float scale = 1f) {
		GameObject newText = (GameObject) Instantiate(preludeText);
		newText.transform.localPosition = new Vector3(x, y, -10);
		newText.transform.localScale = new Vector3(scale, scale, 1);
		// A fadeDelay of -1 sets the material to the SetColor color at full alpha right away. None
		// of the calls in FixedUpdate pass -1.
		if(fadeDelay == -1) {
			Color color = newText.GetComponent<SetColor>().color;
			newText.transform.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(color.r, color.g, color.b, 1.0f));
		}
		newText.GetComponent<TextMesh>().text = text;
		newText.GetComponent<SetColor>().fadeInRate = fadeInRate;
		newText.GetComponent<SetColor>().fadeDelay = fadeDelay;
		newText.GetComponent<SetColor>().fadeRate = fadeRate;
		return newText;
	}
}
