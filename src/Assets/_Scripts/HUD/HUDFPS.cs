using UnityEngine;

/// <summary>
/// Shows the frame rate averaged over each updateInterval on the attached GUIText, colored by
/// threshold.
/// </summary>
public class HUDFPS : MonoBehaviour 
{
    public float updateInterval = 0.5f;
 
    private float accum;
    private int frames ;
    private float timeleft;
   
    
   // Use this for initialization
   void Start()
   {
       if( !GetComponent<GUIText>())
       {
           print ("UtilityFramesPerSecond needs a GUIText component!");
           enabled = false;
           return;
       }
       timeleft = updateInterval;  
   }
 
    // Update is called once per frame
    void Update()
    {
        timeleft -= Time.deltaTime;
        // Sums per-frame rates scaled by timeScale. Three frames of 0.02 s at timeScale 1 add 150,
        // which averages to 50 FPS. At timeScale 0 the reading is 0.
        accum += Time.timeScale/Time.deltaTime;
        ++frames;
       
       // Interval ended - update GUI text and start new interval
       if( timeleft <= 0.0)
       {
           // display two fractional digits (f2 format)
           float fps = accum/frames;
           string format = System.String.Format("{0:F2} FPS",fps);
            GetComponent<GUIText >().text = format;
           
           // Below 15 is red, 15 to under 25 is yellow, and 25 or more is green.
           if(fps < 15)
               GetComponent<GUIText>().material.color = Color.red;
           else if( fps < 25)
               GetComponent<GUIText>().material.color = Color.yellow;
           else
               GetComponent<GUIText>().material.color = new Color(0f,0.7f,0f) ;
 
           timeleft = updateInterval;
           accum = 0.0F;
           frames = 0;
       }
    }
}
