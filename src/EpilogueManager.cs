/*
 * Plays a timed epilogue. It makes sure an object named AudioController exists and starts the
 * music, then counts fixed-update ticks to reveal a series of log lines and finally the continue
 * button. Each line is a copy of the preludeText prefab placed under epiloguePanel, and its
 * SetColor component receives the fade settings.
 */
using UnityEngine;

public class EpilogueManager : MonoBehaviour {

    public GameObject preludeText;
    public GameObject continueButton;
    public GameObject galaxy;
    public GameObject epiloguePanel;

    private int updateCount;
    private GameObject t1;
    private GameObject t2;
    private float fadeRate = .1f;
    private float scale = .7f;
    private int standardDelay = 360;
    private int padTime = 50;
    public GameObject audioControllerRef;

    void Awake () {
        // The prefab is copied only when no object with that exact name is found, and the copy is
        // renamed so later lookups find it.
        if(!GameObject.Find("AudioController")) {
            GameObject g1 = (GameObject)Object.Instantiate(audioControllerRef);
            g1.name = "AudioController";
        }
    }
	// Use this for initialization
	void Start () {
        Application.targetFrameRate = 30;
        AudioController.PlayMusic("Thunder Dreams Small");
	}
	
	void FixedUpdate () {
        // Ticks count from zero. The first line appears at tick 60 and each later step comes 90
        // ticks apart, so the last log line shows at 60 + 5*90 = 510 and the button at 600.
        int sceneStartTime = 60;
        if (updateCount == sceneStartTime) {
            ShowText("Simulant Activity Log:  Dump 10/14", 0.0f, 15.0f, 0.05f, 99999999, 0.03f, 1f);
        } else if (updateCount == sceneStartTime + 1 * 90) {
            ShowText("12967: Logic Module Deactivated. -SUCCESS-", -6.3f, 12.0f, 0.05f, 99999999, 0.03f, 1f);
        } else if (updateCount == sceneStartTime + 2 * 90) {
            ShowText("12968: Command Module Deactivated. -SUCCESS-", -2.5f, 9.0f, 0.05f, 99999999, 0.03f, 1f);
        } else if (updateCount == sceneStartTime + 3 * 90) {
            ShowText("12969: Subspace Module. State Unknown -ERROR-", -2.2f, 6f, 0.05f, 99999999, 0.03f, 1f);
        } else if (updateCount == sceneStartTime + 4 * 90) {
            ShowText("12969: Err Msg = 'Learn anything useful, young one?'", 0.0f, 3.0f, 0.05f, 99999999, 0.03f, 1f);
        } else if (updateCount == sceneStartTime + 5 * 90) {
            ShowText("-- Log Ends --", 0.0f, 0, 0.05f, 99999999, 0.03f, 1f);
        } else if (updateCount == sceneStartTime + 6 * 90) {
            continueButton.SetActive(true);
        } 
        // The counter is incremented after the checks, so each equality matches exactly one tick.
        updateCount++;
    }

    GameObject ShowText(string text, float x, float y, float fadeInRate, int fadeDelay, float fadeRate, float scale,TextAnchor anchor = TextAnchor.MiddleCenter) {
        GameObject t = (GameObject)Object.Instantiate(preludeText);
        t.transform.parent = epiloguePanel.transform;
        t.GetComponent<TextMesh>().anchor = anchor;
        
        t.transform.localPosition = new Vector3(x, y, -10);
        t.transform.localScale = new Vector3(scale, scale, 1);
        // A fadeDelay of -1 sets the material alpha to 1 at once and keeps the RGB of the SetColor
        // color. Any other value skips this step.
        if(fadeDelay == -1) {
            Color col = t.GetComponent<SetColor>().color;
            t.transform.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(col.r, col.g, col.b, 1));
            
        }
        t.GetComponent<TextMesh>().text = text;
        t.GetComponent<SetColor>().fadeInRate = fadeInRate;
        t.GetComponent<SetColor>().fadeDelay = fadeDelay;
        t.GetComponent<SetColor>().fadeRate = fadeRate;
        return t;
    }
}
