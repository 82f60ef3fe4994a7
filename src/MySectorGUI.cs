/*
 * Draws two side-by-side immediate-mode windows: one lists world-editor project directories with
 * create, edit and delete controls, the other lists finalized world files with play, delete and
 * upload controls. OnGUI builds the list style on its first call and then redraws both windows on
 * every call. Nullable fields act as mode switches that replace a list with a confirmation prompt
 * or an upload form until the user answers. ConfirmDelete is shared by both windows. guidCache
 * keeps each finalized file's mission GUID so it is computed once per path rather than on every
 * GUI pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;

public class MySectorGUI
{
	/// <summary>
	/// Placed just left of screen centre: x = width/2 - 385 with width 380 leaves a 5px gap before
	/// the centre line, e.g. a 1280-wide screen gives x = 255 and a right edge at 635. Screen size
	/// is read once, when the object is constructed.
	/// </summary>
	private Rect windowRect = new Rect((float)(Screen.width / 2 - 385), (float)(Screen.height / 2 - 250), 380f, 500f);
	private const int WINDOW_WIDTH = 380;
	private const int WINDOW_HEIGHT = 500;
	/// <summary>
	/// Starts 10px right of the projects window (centre + 5), e.g. x = 645 on a 1280-wide screen,
	/// so the two windows sit side by side.
	/// </summary>
	private Rect finalizedWindowRect = new Rect((float)(Screen.width / 2 - 385 + 380 + 10), (float)(Screen.height / 2 - 250), 380f, 500f);
	private const int FINALIZED_WINDOW_WIDTH = 380;
	private const int FINALIZED_WINDOW_HEIGHT = 500;
	private bool started;
	private GUIStyle listStyle = new GUIStyle();
	/// <summary>
	/// Maps a finalized file path to its mission GUID; filled lazily in DoFinalizedEditorWindow.
	/// </summary>
	private Dictionary<string, string> guidCache = new Dictionary<string, string>();
	/// <summary>
	/// While non-null, the projects window shows a delete prompt for this directory in place of the
	/// list.
	/// </summary>
	private string mapToDelete;
	/// <summary>
	/// Default contents of the create fields; the size text is re-parsed and clamped when CREATE is
	/// pressed.
	/// </summary>
	private string createWorldNameText = "UNSET";
	private string createWorldWidthText = "128";
	private string createWorldHeightText = "84";
	private Vector2 scrollPos = Vector2.zero;
	private string finalizedMapToDelete;
	private Vector2 finalizedScrollPos = Vector2.zero;
	/// <summary>
	/// While non-null, the finalized window shows the upload form; holds the path built when Upload
	/// is pressed.
	/// </summary>
	private string finalizedMapToUpload;
	private bool uploadLicenseAcceptToggle;
	private string uploadLicenseText;
	private Vector2 ulscrollpos;
	private string mapName;
	private string mapAuthor;
	private string mapEmail;
	private int mapWidth;
	private int mapHeight;
	private string mapDesc;
	private Vector2 mapDescScrollPos = new Vector2(0f, 0f);
	/// <summary>
	/// Checked before every other mode in the finalized window; only the OK button after a
	/// completed upload clears it.
	/// </summary>
	private bool uploadingMap;
	private bool uploadMapComplete;
	private string uploadMapResult;
	private string mapUploading;

	/// <summary>
	/// Builds the list style: white text, one 2x2 texture shared by the hover and onHover states,
	/// and 4px padding on every side through the chained assignment.
	/// </summary>
	private void Start()
	{
		this.listStyle.normal.textColor = Color.white;
		GUIStyleState onHover = this.listStyle.onHover;
		Texture2D hoverTexture = new Texture2D(2, 2);
		this.listStyle.hover.background = hoverTexture;
		onHover.background = hoverTexture;
		this.listStyle.padding.left = (this.listStyle.padding.right = (this.listStyle.padding.top = (this.listStyle.padding.bottom = 4)));
		this.started = true;
	}

	/// <summary>
	/// The started flag makes Start run once, on the first call, before anything is drawn with the
	/// list style.
	/// </summary>
	public void OnGUI()
	{
		if (!this.started)
		{
			this.Start();
		}

		GUIUtils.MyWindow(this.windowRect, new GUI.WindowFunction(this.DoMySectorEditorWindow), "World Projects", GalManager.instance.skin.GetStyle("MyWindow"));
		GUIUtils.MyWindow(this.finalizedWindowRect, new GUI.WindowFunction(this.DoFinalizedEditorWindow), "Finalized Worlds", GalManager.instance.skin.GetStyle("MyWindow"));
	}

	private void DoMySectorEditorWindow(int windowID)
	{
		GUILayout.BeginVertical("box", new GUILayoutOption[0]);
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label("Name", new GUILayoutOption[]
		{
			GUILayout.Width(50f)
		});
		this.createWorldNameText = GUILayout.TextField(this.createWorldNameText, new GUILayoutOption[]
		{
			GUILayout.Width(140f)
		});
		GUILayout.Space(10f);
		GUILayout.Label("Size:", new GUILayoutOption[]
		{
			GUILayout.Width(30f)
		});
		this.createWorldWidthText = GUILayout.TextField(this.createWorldWidthText, new GUILayoutOption[]
		{
			GUILayout.Width(40f)
		});
		GUILayout.Label("X", new GUILayoutOption[]
		{
			GUILayout.Width(10f)
		});
		this.createWorldHeightText = GUILayout.TextField(this.createWorldHeightText, new GUILayoutOption[]
		{
			GUILayout.Width(40f)
		});
		GUILayout.EndHorizontal();
		GUILayout.Label("Each dimension limited to range 20 - 256", new GUILayoutOption[0]);
		// Both fields are parsed together, so a bad entry in either one resets both to 128 x 84.
		// Each value is then clamped to 20..256: "300" by "10" becomes 256 by 20.
		if (GUILayout.Button("CREATE", new GUILayoutOption[0]))
		{
			int width;
			int height;
			try
			{
				width = int.Parse(this.createWorldWidthText);
				height = int.Parse(this.createWorldHeightText);
			}
			catch (Exception)
			{
				width = 128;
				height = 84;
			}
			if (width > 256)
			{
				width = 256;
			}
			if (width < 20)
			{
				width = 20;
			}
			if (height > 256)
			{
				height = 256;
			}
			if (height < 20)
			{
				height = 20;
			}
			// Writes the values actually used back into the fields so the user sees the clamped
			// size.
			this.createWorldWidthText = width.ToString();
			this.createWorldHeightText = height.ToString();

			// The global game-space size is set only when a directory is returned for the name.
			string worldEditorDir = FileManager.CreateWorldEditorDirectory(this.createWorldNameText);
			if (worldEditorDir != null)
			{
				GameSpace.GAMESPACE_WIDTH = width;
				GameSpace.GAMESPACE_HEIGHT = height;
			}
		}
		GUILayout.EndVertical();
		this.scrollPos = GUILayout.BeginScrollView(this.scrollPos, new GUILayoutOption[0]);
		// ConfirmDelete returns true once Yes or No is pressed, which clears the prompt and brings
		// the list back.
		if (this.mapToDelete != null)
		{
			if (this.ConfirmDelete(this.mapToDelete))
			{
				this.mapToDelete = null;
			}
		}
		else
		{
			// The directory list is read from disk on every GUI pass, so created or deleted
			// projects show up without a refresh step.
			string[] worldEditorDirectories = FileManager.GetWorldEditorDirectories();
			for (int i = 0; i < worldEditorDirectories.Length; i++)
			{
				string worldDir = worldEditorDirectories[i];
				string fileName = System.IO.Path.GetFileName(worldDir);
				GUILayout.BeginHorizontal("box", new GUILayoutOption[0]);
				GUILayout.Label(fileName, new GUILayoutOption[]
				{
					GUILayout.ExpandWidth(true)
				});


				if (GUILayout.Button("Edit", new GUILayoutOption[]
					{
						GUILayout.Width(60f)
					}))
					{
						// Rebuilds the project path from the base directory, loads its save file
						// into GameSpace together with the directory, and switches to the Game
						// scene.
						string myWorldDir = FileManager.GetWorldEditorBaseDir() + fileName;
						GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetWorldEditorSaveFile(myWorldDir), null, null, myWorldDir, null);
						Application.LoadLevel("Game");
					}
					if (GUILayout.Button("Delete", new GUILayoutOption[]
					{
						GUILayout.Width(60f)
					}))
					{
						this.mapToDelete = FileManager.GetWorldEditorBaseDir() + fileName;
					}

				GUILayout.EndHorizontal();
			}
		}
		GUILayout.EndScrollView();
	}

	/// <summary>
	/// Shows a Yes/No prompt for dir. Yes deletes the directory recursively and logs any exception
	/// instead of throwing it. Returns true when either button is pressed, so the caller clears its
	/// pending path even if the delete failed.
	/// </summary>
	private bool ConfirmDelete(string dir)
	{
		GUILayout.Label("Delete " + System.IO.Path.GetFileName(dir) + "?", GalManager.instance.skin.GetStyle("ConfirmLabel"), new GUILayoutOption[0]);
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		bool yes = GUILayout.Button("Yes", new GUILayoutOption[0]);
		if (yes)
		{
			try
			{
				Directory.Delete(dir, true);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.Log(ex.Message);
			}
		}
		bool no = GUILayout.Button("No", new GUILayoutOption[0]);
		GUILayout.EndHorizontal();
		return yes || no;
	}

	/// <summary>
	/// Picks one view per pass, in this order: upload progress, delete prompt, upload form, then
	/// the file list.
	/// </summary>
	private void DoFinalizedEditorWindow(int windowID)
	{
		this.finalizedScrollPos = GUILayout.BeginScrollView(this.finalizedScrollPos, new GUILayoutOption[0]);
		if (this.uploadingMap)
		{
			GUILayout.Label("Uploading map.  Please wait...", new GUILayoutOption[0]);
			// Until uploadMapComplete is set, only the wait label shows and there is no way to
			// leave this view.
			if (this.uploadMapComplete)
			{
				GUILayout.Label(this.uploadMapResult, new GUILayoutOption[0]);
				if (GUILayout.Button("OK", new GUILayoutOption[0]))
				{
					this.uploadingMap = false;
				}
			}
		}
		else if (this.finalizedMapToDelete != null)
		{
			if (this.ConfirmDelete(this.finalizedMapToDelete))
			{
				this.finalizedMapToDelete = null;
			}
		}
		else if (this.finalizedMapToUpload != null)
		{
			GUILayout.BeginVertical(GalManager.instance.skin.GetStyle("box"), new GUILayoutOption[0]);
			GUILayout.Label("Upload Map:", GalManager.instance.skin.GetStyle("ConfirmLabel"), new GUILayoutOption[0]);
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Label("Map Name:", new GUILayoutOption[]
			{
				GUILayout.Width(75f)
			});
			this.mapName = GUILayout.TextField(this.mapName, new GUILayoutOption[0]);
			// Each field is cut back to its limit after every edit (name 64, author 32, email 128,
			// description 512), so pasted text is truncated rather than rejected.
			if (this.mapName.Length > 64)
			{
				this.mapName = this.mapName.Substring(0, 64);
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Label("Author:", new GUILayoutOption[]
			{
				GUILayout.Width(75f)
			});
			this.mapAuthor = GUILayout.TextField(this.mapAuthor, new GUILayoutOption[0]);
			if (this.mapAuthor.Length > 32)
			{
				this.mapAuthor = this.mapAuthor.Substring(0, 32);
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Label("Email:", new GUILayoutOption[]
			{
				GUILayout.Width(75f)
			});
			this.mapEmail = GUILayout.TextField(this.mapEmail, new GUILayoutOption[0]);
			if (this.mapEmail.Length > 128)
			{
				this.mapEmail = this.mapEmail.Substring(0, 128);
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			// The counter shows the length from before this pass's edit.
			GUILayout.Label("Desc: (" + this.mapDesc.Length + "/512)", new GUILayoutOption[]
			{
				GUILayout.Width(75f)
			});
			this.mapDesc = GUILayout.TextArea(this.mapDesc, new GUILayoutOption[]
			{
				GUILayout.Height(100f)
			});
			if (this.mapDesc.Length > 512)
			{
				this.mapDesc = this.mapDesc.Substring(0, 512);
			}
			GUILayout.EndHorizontal();

			// The license text is loaded from the uploadLicense resource the first time the form
			// is shown and kept for later passes.
			if (this.uploadLicenseText == null)
			{
			    var text = UnityEngine.Resources.Load("uploadLicense") as TextAsset;
                uploadLicenseText = text.text;
			}

			// The license and its accept toggle appear only until acceptance has been saved once
			// in GameSettings.
			if (!GameSettings.onlineLicenseAccepted)
			{
				this.ulscrollpos = GUILayout.BeginScrollView(this.ulscrollpos, new GUILayoutOption[]
				{
					GUILayout.Height(100f)
				});
				GUILayout.TextArea(this.uploadLicenseText, new GUILayoutOption[0]);
				GUILayout.EndScrollView();
				this.uploadLicenseAcceptToggle = GUILayout.Toggle(this.uploadLicenseAcceptToggle, "Accept License Agreement", new GUILayoutOption[0]);
			}

			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			// OK is offered only after the toggle is ticked now or the license was accepted
			// earlier.
			if (this.uploadLicenseAcceptToggle || GameSettings.onlineLicenseAccepted)
			{
				if (GUILayout.Button("OK", new GUILayoutOption[0]))
				{
					// Stores author and email as the next defaults, saves the license acceptance,
					// and only then starts the upload. Any exception is logged, and the form is
					// closed on both paths.
					try
					{
						GameSettings.mapAuthor = this.mapAuthor;
						GameSettings.mapEmail = this.mapEmail;
						GameSettings.onlineLicenseAccepted = true;
						GameSettings.Write();
						this.UploadMap(this.finalizedMapToUpload);
					}
					catch (Exception ex)
					{
						UnityEngine.Debug.Log(ex.Message);
						UnityEngine.Debug.Log(ex.StackTrace);
					}
					this.finalizedMapToUpload = null;
				}
			}
			if (GUILayout.Button("Cancel", new GUILayoutOption[0]))
			{
				this.finalizedMapToUpload = null;
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}
		else
		{
			string[] finalizedFiles = FileManager.GetFinalizedFiles();
			for (int i = 0; i < finalizedFiles.Length; i++)
			{
				string finalizedFile = finalizedFiles[i];
				string fileName = System.IO.Path.GetFileName(finalizedFile);
				GUILayout.BeginHorizontal("box", new GUILayoutOption[0]);
				GUILayout.Label(fileName, new GUILayoutOption[]
				{
					GUILayout.ExpandWidth(true)
				});
				if (GUILayout.Button("Play", new GUILayoutOption[]
				{
					GUILayout.Width(40f)
				}))
				{
					// Finalized worlds are loaded straight from their file, with "auto" passed as
					// the third Prep argument.
					GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, finalizedFile, "auto", null, null, null);
					Application.LoadLevel("Game");
				}
				if (GUILayout.Button("Delete", new GUILayoutOption[]
				{
					GUILayout.Width(50f)
				}))
				{
					// Deletes the directory named after the file without its extension, e.g.
					// "Alpha.cw3" targets finalizedDir + "Alpha", removing every file in it.
					this.finalizedMapToDelete = FileManager.GetFinalizedDir() + System.IO.Path.GetFileNameWithoutExtension(fileName);
				}
				// An "uploaded" marker file in the map's directory shows the green label and hides
				// the Upload button.
				if (File.Exists(FileManager.GetFinalizedDir() + System.IO.Path.GetFileNameWithoutExtension(fileName) + "/uploaded"))
				{
					GUI.color = Color.green;
					GUILayout.Label("Uploaded", new GUILayoutOption[]
					{
						GUILayout.Width(65f)
					});
					GUI.color = Color.white;
				}
				else
				{
					if (!this.guidCache.ContainsKey(finalizedFile))
					{
						this.guidCache[finalizedFile] = SaveGameManager.CalculateMissionGUID(finalizedFile);
					}
					// Upload is offered only once the mission for this file's GUID is complete;
					// otherwise a red "Post Score" label shows.
					if (MissionStats.IsMissionComplete(this.guidCache[finalizedFile]))
					{
						if (GUILayout.Button("Upload", new GUILayoutOption[]
						{
							GUILayout.Width(65f)
						}))
						{
							// Builds finalizedDir + "Alpha/Alpha.cw3" for "Alpha.cw3". It also
							// prefills the form from the file name and saved settings and clears
							// the description and the previous result.
							this.finalizedMapToUpload = FileManager.GetFinalizedDir() + System.IO.Path.GetFileNameWithoutExtension(fileName) + "/" + System.IO.Path.GetFileName(fileName);
							this.mapName = System.IO.Path.GetFileNameWithoutExtension(fileName);
							this.mapAuthor = GameSettings.mapAuthor;
							this.mapEmail = GameSettings.mapEmail;
							this.mapWidth = 0;
							this.mapHeight = 0;
							this.mapDesc = string.Empty;
							this.uploadMapComplete = false;
							this.uploadMapResult = string.Empty;
						}
					}
					else
					{
						GUI.contentColor = Color.red;
						GUILayout.Label("Post Score", new GUILayoutOption[]
						{
							GUILayout.Width(65f)
						});
						GUI.contentColor = Color.white;
					}
				}
				GUILayout.EndHorizontal();
			}
		}
		GUILayout.EndScrollView();
	}

	/// <summary>
	/// Reverts s to originalS when it does not parse, otherwise clamps it to min..max as text: with
	/// 20..256, "300" becomes "256" and "x" becomes originalS.
	/// </summary>
	private void ValidateInt(ref string s, string originalS, int min, int max)
	{
		int value;
		bool parsed = int.TryParse(s, out value);
		if (!parsed)
		{
			s = originalS;
		}
		else if (value < min)
		{
			s = min.ToString();
		}
		else if (value > max)
		{
			s = max.ToString();
		}
	}

	/// <summary>
	/// Same as the int version, but float.TryParse follows the current culture's number format.
	/// </summary>
	private void ValidateFloat(ref string s, string originalS, float min, float max)
	{
		float value;
		bool parsed = float.TryParse(s, out value);
		if (!parsed)
		{
			s = originalS;
		}
		else if (value < min)
		{
			s = min.ToString();
		}
		else if (value > max)
		{
			s = max.ToString();
		}
	}

	/// <summary>
	/// Clamps s in place to min..max.
	/// </summary>
	private void ValidateFloat(ref float s, float originalS, float min, float max)
	{
		if (s < min)
		{
			s = min;
		}
		else if (s > max)
		{
			s = max;
		}
	}

	private byte[] GetThumbnailData(string mapFile, GameMap map)
	{
		return null;
	}

	/// <summary>
	/// Called from the upload form's OK with the path built when Upload was pressed.
	/// </summary>
	private void UploadMap(string mapFile)
	{
	}

	/// <summary>
	/// Its signature matches the WebClient.UploadDataCompleted event handler.
	/// </summary>
	private void UploadMapCallback(object sender, UploadDataCompletedEventArgs e)
	{
	}
}
