/*
 * Startup screen that shows the license text until it is accepted and then shows a five-part
 * product key form. OnGUI chooses the screen from GameSettings.licenseAccepted. Key fields are
 * normalised on every pass. Enter Key or Return joins the parts with dashes and checks them with
 * Encoder.CheckKey. A valid key is saved through FileManager and the main menu scene loads;
 * otherwise an error line stays on screen.
 */
using System;
using System.Text;
using UnityEngine;

public class KeyEntryGUI : MonoBehaviour
{
    private string license;

    private string set0 = string.Empty;
    private string set1 = string.Empty;
    private string set2 = string.Empty;
    private string set3 = string.Empty;
    private string set4 = string.Empty;
    private int previousSet0Length;
    private int previousSet1Length;
    private int previousSet2Length;
    private int previousSet3Length;
    private int previousSet4Length;
    private bool invalidKeyDisplay;

    private bool first = true; 

    private Vector2 licenseScroll;

    private void Start()
    {
        GameSettings.Read();
        TextAsset bindata = Resources.Load("license") as TextAsset;
        // The license resource's bytes are decoded as ASCII text for the scrolling text area.
        license = Encoding.ASCII.GetString(bindata.bytes);
   }

    private void Update()
    {
    }

    private void OnGUI()
    {
        if( !GameSettings.licenseAccepted)
            ShowLicense();
        else
            ShowKeyEntry();
    }
    
    private void ShowLicense()
    {
        GUILayout.BeginHorizontal(GUILayout.Width(Screen.width));
        GUILayout.FlexibleSpace();
        int maxWidth=Screen.width;
        // The license view is as wide as the screen, up to 1024.
        if( maxWidth >1024 )
            maxWidth=1024;
        licenseScroll=GUILayout.BeginScrollView(licenseScroll, GUILayout.Width (maxWidth), GUILayout.Height (Screen.height-50));
        GUILayout.TextArea(license);
        GUILayout.EndScrollView();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("I AGREE", GUILayout.Width(150)))
        {
            // Settings are re-read so that the write starts from the stored values, with only the
            // accepted flag changed.
            GameSettings.Read();
            GameSettings.licenseAccepted = true;
            GameSettings.Write();
        }

        if (GUILayout.Button("I DO NOT AGREE", GUILayout.Width(150)))
        {
            Application.Quit();
        }      
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    private void ShowKeyEntry()
    {
        GUIStyle titleStyle = new GUIStyle();
        titleStyle.fontSize = 36;
        titleStyle.normal.textColor = Color.white;
        titleStyle.alignment = TextAnchor.MiddleCenter;
        GUI.Label(new Rect(Screen.width/2-135, 0, 280, 80), "Creeper World III", titleStyle);

        GUIStyle subStyle = new GUIStyle();
        subStyle.fontSize = 26;
        subStyle.normal.textColor = new Color(0.8f,0.85f,1);
        subStyle.alignment = TextAnchor.MiddleCenter;
        GUI.Label(new Rect(Screen.width/2-135, 47, 280, 50), "Arc Eternal", subStyle);

        titleStyle = new GUIStyle();
        titleStyle.fontSize = 14;
        titleStyle.normal.textColor = new Color(0.85f, 0.85f, 0.85f);
        titleStyle.alignment = TextAnchor.MiddleCenter;
        GUI.Label(new Rect(Screen.width/2-300, 60, 600, 100), "Enter your product key below.\nIf you don't have a key, visit daltador.com for purchase info.", titleStyle);

        GUI.BeginGroup(new Rect(Screen.width/2-128, Screen.height/2-150, 280, 100));
        GUI.Box(new Rect(0, 0, 280, 100), "Product Key");

        GUI.SetNextControlName("set0");
        // The first field accepts 24 characters so that a whole pasted key fits; the other fields
        // hold 4.
        set0 = GUI.TextField(new Rect(5, 30, 50, 20), set0, 24);

        GUI.SetNextControlName("set1");
        set1 = GUI.TextField(new Rect(60, 30, 50, 20), set1, 4);

        GUI.SetNextControlName("set2");
        set2 = GUI.TextField(new Rect(115, 30, 50, 20), set2, 4);
        
        GUI.SetNextControlName("set3");
        set3 = GUI.TextField(new Rect(170, 30, 50, 20), set3, 4);

        GUI.SetNextControlName("set4");
        set4 = GUI.TextField(new Rect(225, 30, 50, 20), set4, 4);

        // Text longer than 4 but shorter than 24 is cut to 4. Exactly 24 characters is treated as
        // a full key, as five groups of four plus four dashes (5*4+4=24), and is split on the
        // dashes into the five fields.
        if( set0.Length>4 && set0.Length<24 )
            set0 = set0.Substring(0, 4);
        if( set0.Length==24 )
        {
            string[] splitStr = set0.Split(new char[]{'-'});
            set0=splitStr[0].Trim().ToUpper();
            set1=splitStr[1].Trim().ToUpper();
            set2=splitStr[2].Trim().ToUpper();
            set3=splitStr[3].Trim().ToUpper();
            set4=splitStr[4].Trim().ToUpper();
            previousSet4Length = 3;
        }

        // Trimming and uppercasing on every pass means typed lowercase shows as uppercase right
        // away.
        set0 = set0.Trim().ToUpper();
        set1 = set1.Trim().ToUpper();
        set2 = set2.Trim().ToUpper();
        set3 = set3.Trim().ToUpper();
        set4 = set4.Trim().ToUpper();

        if (invalidKeyDisplay)
        {
            titleStyle.fontSize = 10;
            titleStyle.normal.textColor = new Color(1.0f, 0.4f, 0.4f);
            titleStyle.alignment = TextAnchor.MiddleCenter;
            GUI.Label(new Rect(0, 50, 280, 20), "Invalid Key.  Double check the key and try again.", titleStyle);
        }

        GUI.SetNextControlName("EnterKey");
        // Return submits too; the test reads the key code of the current event whatever its type.
        if (GUI.Button(new Rect(88, 70, 100, 20), "Enter Key") || Event.current.keyCode== KeyCode.Return)
        {
            string key = set0 + "-" + set1 + "-" + set2 + "-" + set3 + "-" + set4;

            bool isValid;
            uint hash0;
            uint hash1;
            // Any exception thrown by the check counts as an invalid key.
            try
            {
                isValid = Encoder.CheckKey(key, out hash0, out hash1);
            }
            catch( Exception )
            {
                isValid = false;
            }
            if( isValid)
            {
                FileManager.SaveKey(key);
                LoadGame();
            }
            else
            {
                invalidKeyDisplay = true;
            }            
        }
        
        GUI.EndGroup();

        // Focus goes to the first field on the first pass only.
        if( first )
        {
            GUI.FocusControl("set0");
            first = false;
        }

        previousSet0Length = set0.Length;
        previousSet1Length = set1.Length;
        previousSet2Length = set2.Length;
        previousSet3Length = set3.Length;
        previousSet4Length = set4.Length;
    }

    void LoadGame()
    {
        Application.LoadLevel("MainMenu");
    }
}
