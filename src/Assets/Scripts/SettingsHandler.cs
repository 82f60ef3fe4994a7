/*
 * Connects the settings screen's NGUI sliders and checkboxes to the static GameSettings store.
 * Awake finds the controls by name under UI Root (2D), loads saved settings with GameSettings.Read
 * and copies them into the controls. Apply buttons copy control values back, recolour the running
 * creeper simulation when a GameSpace instance exists, and save with GameSettings.Write. Volume
 * sliders save on release, using the control name recorded at press-down. Slider change callbacks
 * set volumes live and keep the two colour preview swatches in step.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

public class SettingsHandler : MonoBehaviour
{
	/// <summary>
	/// Multiplier applied to half the screen height when SetCameraSize sets the orthographic size.
	/// </summary>
	private float zoomLevel;
	/// <summary>
	/// Name of the control under the last press-down; OnPress reads it again on release, when
	/// UICamera.lastHit may point elsewhere.
	/// </summary>
	private string lastHit;
	private UISlider sliderCreeperRed, sliderCreeperGreen, sliderCreeperBlue, sliderACRed, sliderACGreen, sliderACBlue;
	private UISprite creeperCurrentColor, acCurrentColor;
	private bool firstEffectsVolumeSliderChange = true;
	private bool firstMusicVolumeSliderChange = true;
	
	public void Awake()
	{
		UISlider soundEffectsVolumeSlider = UberFind.Find("UI Root (2D)", "SoundEffectsVolumeSlider").GetComponent<UISlider>();
		UISlider musicVolumeSlider = UberFind.Find("UI Root (2D)", "MusicVolumeSlider").GetComponent<UISlider>();
		
		UICheckbox sporeAlarmCheckbox = UberFind.Find("UI Root (2D)", "SoundEffectsSporeAlarmCheckbox").GetComponent<UICheckbox>();
		UICheckbox cnAlarmCheckbox = UberFind.Find("UI Root (2D)", "SoundEffectsCNAlarmCheckbox").GetComponent<UICheckbox>();
		UICheckbox noCloseConfirmationCheckbox = UberFind.Find("UI Root (2D)", "NoCloseConfirmationCheckbox").GetComponent<UICheckbox>();
		UICheckbox noUnpauseAfterConversationCheckbox = UberFind.Find("UI Root (2D)", "NoUnpauseAfterConversationCheckbox").GetComponent<UICheckbox>();
		UICheckbox noPauseButtonCheckbox = UberFind.Find("UI Root (2D)", "NoPauseButtonCheckbox").GetComponent<UICheckbox>();
		UICheckbox noSplashScreenCheckbox = UberFind.Find("UI Root (2D)", "NoSplashScreenCheckbox").GetComponent<UICheckbox>();
		UICheckbox noTagsCheckbox = UberFind.Find("UI Root (2D)", "NoTagsCheckbox").GetComponent<UICheckbox>();
		
		sliderCreeperRed = UberFind.Find("UI Root (2D)", "SliderCreeperRed").GetComponent<UISlider>();
		sliderCreeperGreen = UberFind.Find("UI Root (2D)", "SliderCreeperGreen").GetComponent<UISlider>();
		sliderCreeperBlue = UberFind.Find("UI Root (2D)", "SliderCreeperBlue").GetComponent<UISlider>();
		sliderACRed = UberFind.Find("UI Root (2D)", "SliderACRed").GetComponent<UISlider>();
		sliderACGreen = UberFind.Find("UI Root (2D)", "SliderACGreen").GetComponent<UISlider>();
		sliderACBlue = UberFind.Find("UI Root (2D)", "SliderACBlue").GetComponent<UISlider>();
		creeperCurrentColor = UberFind.Find("UI Root (2D)", "CreeperCurrentColor").GetComponent<UISprite>();
		acCurrentColor = UberFind.Find("UI Root (2D)", "ACCurrentColor").GetComponent<UISprite>();
		
		// Saved settings are loaded before any control is filled, so the controls start from the
		// stored values.
		GameSettings.Read();
		soundEffectsVolumeSlider.sliderValue = GameSettings.soundEffectsVolume;
		musicVolumeSlider.sliderValue = GameSettings.musicVolume;
		
		sporeAlarmCheckbox.isChecked = GameSettings.sporeAlarm;
		cnAlarmCheckbox.isChecked = GameSettings.cnAlarm;
		noCloseConfirmationCheckbox.isChecked = GameSettings.noCloseConfirmation;
		noUnpauseAfterConversationCheckbox.isChecked = GameSettings.noUnpauseAfterConversation;
		noPauseButtonCheckbox.isChecked = GameSettings.noPauseButton;
		noSplashScreenCheckbox.isChecked = GameSettings.skipSplash;
		noTagsCheckbox.isChecked = GameSettings.noTags;
		
		sliderCreeperRed.sliderValue = GameSettings.creeperRed;
		sliderCreeperGreen.sliderValue = GameSettings.creeperGreen;
		sliderCreeperBlue.sliderValue = GameSettings.creeperBlue;
		sliderACRed.sliderValue = GameSettings.acRed;
		sliderACGreen.sliderValue = GameSettings.acGreen;
		sliderACBlue.sliderValue = GameSettings.acBlue;
	}
	
	public void OnPress(bool isDown)
	{
		if (isDown)
		{
			lastHit = UICamera.lastHit.transform.name;

			// Copies all six colour sliders into GameSettings, recolours the live creeper texture
			// when a game is running, then saves.
			if(lastHit == "MenuApplyVideoButton")
			{
				GameSettings.creeperRed = sliderCreeperRed.sliderValue;
				GameSettings.creeperGreen = sliderCreeperGreen.sliderValue;
				GameSettings.creeperBlue = sliderCreeperBlue.sliderValue;
				GameSettings.acRed = sliderACRed.sliderValue;
				GameSettings.acGreen = sliderACGreen.sliderValue;
				GameSettings.acBlue = sliderACBlue.sliderValue;
				
				// With no GameSpace instance there is no simulation to recolour; the colours are
				// still saved below.
				if(GameSpace.instance != null)
				{
					GameSpace.instance.creeperSimulation.RefreshCreeperTexture(GameSettings.creeperRed, GameSettings.creeperGreen, GameSettings.creeperBlue,
						GameSettings.acRed, GameSettings.acGreen, GameSettings.acBlue);
				}
				
				GameSettings.Write();
			}
			else if(lastHit == "MenuApplyMiscButton")
			{
				// These checkboxes are found with GameObject.Find, which only returns active
				// objects, so the misc panel must be showing when apply is pressed. The spore and
				// CN alarm boxes are not read here, because their own callbacks save them.
				GameSettings.noCloseConfirmation = GameObject.Find("NoCloseConfirmationCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.noUnpauseAfterConversation = GameObject.Find("NoUnpauseAfterConversationCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.noPauseButton = GameObject.Find("NoPauseButtonCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.skipSplash = GameObject.Find("NoSplashScreenCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.noTags = GameObject.Find("NoTagsCheckbox").GetComponent<UICheckbox>().isChecked;
				
				GameSettings.Write();
				
				//hide the pause button in-game if we've chosen to do so
				GameObject pauseButton = UberFind.Find("UI Root (2D)", "PauseIndicatorButton");
				// Only acts when the pause button is found. With the option off, the button's
				// visibility follows GameSpace.instance.paused.
				if(pauseButton != null){
					if(GameSettings.noPauseButton){
						pauseButton.SetActiveRecursively(false);
					}
					else {
						pauseButton.SetActiveRecursively(GameSpace.instance.paused);					
					}
				}
			}
			else if(lastHit == "RestoreCreeperColor")
			{
				// Restores the default creeper colours, recolours the running simulation, then
				// moves the three creeper sliders to match. The AC sliders keep their values.
				GameSettings.DefaultCreeperColor();
				
				if(GameSpace.instance != null)
				{
					GameSpace.instance.creeperSimulation.RefreshCreeperTexture(GameSettings.creeperRed, GameSettings.creeperGreen, GameSettings.creeperBlue,
						GameSettings.acRed, GameSettings.acGreen, GameSettings.acBlue);
				}
				
				sliderCreeperRed.sliderValue = GameSettings.creeperRed;
				sliderCreeperGreen.sliderValue = GameSettings.creeperGreen;
				sliderCreeperBlue.sliderValue = GameSettings.creeperBlue;
			}
			else if(lastHit == "RestoreACColor")
			{
				// Same as the creeper reset, but for the three AC colour channels.
				GameSettings.DefaultACColor();
				
				if(GameSpace.instance != null)
				{
					GameSpace.instance.creeperSimulation.RefreshCreeperTexture(GameSettings.creeperRed, GameSettings.creeperGreen, GameSettings.creeperBlue,
						GameSettings.acRed, GameSettings.acGreen, GameSettings.acBlue);
				}
				
				sliderACRed.sliderValue = GameSettings.acRed;
				sliderACGreen.sliderValue = GameSettings.acGreen;
				sliderACBlue.sliderValue = GameSettings.acBlue;
			}

		}
		else 
		{
			// lastHit is null until the first press, so a release before any press is ignored.
			if(lastHit != null){
				
				// Volume is saved once, when the slider is released, rather than on every drag
				// step; the change callbacks have already set the live volume.
				if(lastHit == "SoundEffectsVolumeSlider")
				{
					GameSettings.soundEffectsVolume = GameObject.Find("SoundEffectsVolumeSlider").GetComponent<UISlider>().sliderValue;
					GameSettings.Write();
				}
				else if(lastHit == "MusicVolumeSlider")
				{
					GameSettings.musicVolume = GameObject.Find("MusicVolumeSlider").GetComponent<UISlider>().sliderValue;	
					GameSettings.Write();
				}
			}
		}
	}
	
	/// <summary>
	/// Changes resolution or window mode only when width, height or full-screen state differ from
	/// the request, so a call with the current mode leaves the screen alone. Full-screen sets the
	/// camera size at once from Screen.currentResolution and again a frame later; windowed mode
	/// relies on the delayed call alone.
	/// </summary>
	private void SetFullScreen (bool fullScreen, int w, int h)
	{
		if (fullScreen)
		{
			if (Screen.width != w || Screen.height != h || !Screen.fullScreen)
			{
				Screen.SetResolution(w, h, true);
				
				if(GameSettings.vsyncWhenPossible)
				{
					QualitySettings.vSyncCount = 1;
				}
				else
				{
					QualitySettings.vSyncCount = 0;
				}
				
				SetCameraSize(Screen.currentResolution.height);
				StartCoroutine(DelayedCameraSize());
			}
		}
		else
		{
			if (Screen.width != w || Screen.height != h || Screen.fullScreen)
			{
				Screen.SetResolution(w, h, false);
				
				if(GameSettings.vsyncWhenPossible)
				{
					QualitySettings.vSyncCount = 1;
				}
				else
				{
					QualitySettings.vSyncCount = 0;
				}
				
				StartCoroutine(DelayedCameraSize());
			}
		}
	}
	
	/// <summary>
	/// Waits one frame so that Screen.height reports the size requested through
	/// Screen.SetResolution, then resizes the camera.
	/// </summary>
	public IEnumerator DelayedCameraSize()
	{
		yield return 0;		
		
		SetCameraSize(Screen.height);
	}
	
	private void SetCameraSize(int screenHeight)
	{
		// Halves with integer division, then applies the zoom factor. A 1080-pixel height with
		// zoomLevel 1 gives 540, one world unit per pixel because orthographicSize is half the
		// view height; 1081 also gives 540.
		Camera.main.orthographicSize = (screenHeight / 2) * zoomLevel;
	}
	
	public void OnSoundEffectsVolumeSliderChange(float val)
	{
		if(firstEffectsVolumeSliderChange)
		{
			//the slider gets initialized and changed value immediately but we don't want to do a save or change a volume then.
			//so firstEffectsVolumeSliderChange starts out true,
			//then when the first slider value is registered, set it to false here so that it does all subsequent changes.
			firstEffectsVolumeSliderChange = false;
		}
		else
		{
			SoundManager.SetEffectsVolume(val);
		}
	}
	
	public void OnMusicVolumeSliderChange(float val)
	{
		// Skips the slider's initial value in the same way as the effects slider. Later changes
		// set the music volume live.
		if(firstMusicVolumeSliderChange)
		{
			firstMusicVolumeSliderChange = false;
		}
		else
		{
			SoundManager.SetMusicVolume(val);
		}
	}
	
	/// <summary>
	/// The alarm checkboxes save as soon as they are toggled, with no apply button involved.
	/// </summary>
	public void OnSoundEffectsSporeAlarmCheckbox(bool check)
	{
		GameSettings.sporeAlarm = check;
		GameSettings.Write();
	}
	
	public void OnSoundEffectsCNAlarmCheckbox(bool check)
	{
		GameSettings.cnAlarm = check;
		GameSettings.Write();
	}
	
	/// <summary>
	/// The preview swatch takes the three slider values directly as colour channels in 0..1 with
	/// full alpha; for example, sliders 1, 0.5 and 0 give orange.
	/// </summary>
	private void SetCurrentCreeperColor()
	{
		// Skips the update if a slider callback arrives before Awake has looked the controls up.
		if(sliderCreeperRed != null)
		{
			creeperCurrentColor.color = new Color(sliderCreeperRed.sliderValue, sliderCreeperGreen.sliderValue, sliderCreeperBlue.sliderValue);
		}
	}
	private void SetCurrentACColor()
	{
		if(sliderACRed != null)
		{
			acCurrentColor.color = new Color(sliderACRed.sliderValue, sliderACGreen.sliderValue, sliderACBlue.sliderValue);
		}
	}
	/// <summary>
	/// Each colour callback ignores val and rebuilds the swatch from all three sliders, so any
	/// single change shows the full colour.
	/// </summary>
	public void OnSliderCreeperRedChange(float val)
	{
		SetCurrentCreeperColor();
	}
	public void OnSliderCreeperGreenChange(float val)
	{
		SetCurrentCreeperColor();
	}
	public void OnSliderCreeperBlueChange(float val)
	{
		SetCurrentCreeperColor();
	}
	public void OnSliderACRedChange(float val)
	{
		SetCurrentACColor();
	}
	public void OnSliderACGreenChange(float val)
	{
		SetCurrentACColor();
	}
	public void OnSliderACBlueChange(float val)
	{
		SetCurrentACColor();
	}
}
