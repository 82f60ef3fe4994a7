/*
 * Holds a list of character messages and shows them one at a time in an NGUI dialog, with an IMGUI
 * editor and XML save and load for the list. Setting currentMessage drives the display: it clamps
 * the index, fills the name, text and portrait, sets the Next/Close and Prev buttons, and hides
 * the dialog when stepped past the end. Names and portraits come from GameSpace's custom
 * characters when one is set, otherwise from the built-in names and inspector textures. Every
 * Message clamps its character index to 0 to 7.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class MessageDialogManager : MonoBehaviour {
	/// <summary>
	/// Portrait indices; 6 and 7 have no constant and have empty default names.
	/// </summary>
	public const int CHARACTER_ABRAXIS = 0;
	public const int CHARACTER_LIA = 1;
	public const int CHARACTER_LOKI = 2;
	public const int CHARACTER_HYBRID = 3;
	public const int CHARACTER_IMPERATOR = 4;
	public const int CHARACTER_ALIANA = 5;

	public string[] characterNames;

	public Texture character0Texture;
	public Texture character1Texture;
	public Texture character2Texture;
	public Texture character3Texture;
	public Texture character4Texture;
	public Texture character5Texture;
	public Texture character6Texture;
	public Texture character7Texture;
	
	/// <summary>
	/// Set by Show and cleared by Hide; because it is static, it reflects the latest call on any
	/// instance.
	/// </summary>
	public static bool messageDialogManagerShowing = false;

	public UITexture characterTexture;
	public UILabel messageText;
	public UILabel characterName;
	public UIButton nextButton;
	public UIButton prevButton;
	public UIButton skipButton;
		
	//Messages to be displayed
	public List<Message> messages = new List<Message>();
	/// <summary>
	/// Holds textures passed to SetTexture; ClearTextures destroys them, so the dialog owns a
	/// texture once it is stored.
	/// </summary>
	private Texture[] altTextures = new Texture[8];
	
	private Vector2 conversationScrollPos = new Vector2(0f, 0f);

	// Which message we are currently showing
	private int _currentMessage = 0;
	public int currentMessage {
		get {
			return _currentMessage;
		}
		// Out-of-range values are clamped. With three messages, setting 3 stores 2 and hides the
		// dialog without redrawing, while -1 stores 0 and shows the first message. With no
		// messages, any value ends at 0 and hides the dialog.
		set {
			_currentMessage = value;
			
			// Handle indices that are out of bounds
			if (_currentMessage >= messages.Count) {
				// Past the end
				_currentMessage = messages.Count - 1;
				if (_currentMessage < 0) {
					_currentMessage = 0;
				}
				
				// Close dialog
				Hide();
				return;
			} else if (_currentMessage < 0) {
				// Past the beginning
				_currentMessage = 0;
			}
			
			// Update the current message
			if (messages.Count > 0) {
				Message m = messages[_currentMessage];

				// Character name
				if ((m.character >= 0) && (m.character < characterNames.Length)) {
					if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterName(m.character) != null)) {
						characterName.text = GameSpace.instance.customCharacters.GetCharacterName(m.character);
					}
					else {
						characterName.text = characterNames[m.character];
					}
				}
				else {
					characterName.text = string.Empty;
				}
				
				// Message text
				if (m.message != null) {
					messageText.text = m.message;
				}
				else {
					messageText.text = string.Empty;
				}
				
				// Character
				characterTexture.mainTexture = GetTexture(m.character);
				
				// Hide/Show the next or the close button
				if (_currentMessage >= messages.Count-1) {
					nextButton.transform.Find("Label").GetComponent<UILabel>().text = "CLOSE";
					NGUITools.SetActive(skipButton.gameObject, false);
				}
				else {
					nextButton.transform.Find("Label").GetComponent<UILabel>().text = "Next";
					NGUITools.SetActive(skipButton.gameObject, true);
				}
				
				// Hide/Show previous button
				if (_currentMessage <= 0) {
					NGUITools.SetActive(prevButton.gameObject, false);
				}
				else {
					NGUITools.SetActive(prevButton.gameObject, true);
				}
			}
		}
	}
	
	void Awake () {
		// Eight names, one per portrait index; the last two are empty.
		characterNames = new string[8] {
			"Abraxis Simulant",
			"Lia",
			"Loki Hive",
			"Abrax... Imper...???",
			"Loki Imperator",
			"Aliana",
			string.Empty,
			string.Empty
		};
	}
	
	/// <summary>
	/// Destroys every stored texture before replacing the array, so callers must not keep using
	/// textures they passed to SetTexture.
	/// </summary>
	public void ClearTextures() {
		foreach (Texture tex in altTextures) {
			if (tex != null) {
				Destroy(tex);
			}
		}
		
		altTextures = new Texture[8];
	}
	
	/// <summary>
	/// A null texture is ignored and the slot keeps its earlier value; c outside 0 to 7 throws from
	/// the array access.
	/// </summary>
	public void SetTexture(int c, Texture t) {
		if (t != null) {
			altTextures[c] = t;
		}
	}

	// Figure out what texture to return
	private Texture GetTexture(int c) {
		// Each index first tries GameSpace's custom image and falls back to its inspector texture;
		// any index outside 0 to 7 is treated as 7.
		if (c == CHARACTER_ABRAXIS) {
			if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_ABRAXIS) != null)) {
				return GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_ABRAXIS);
			}
			else {
				return character0Texture;
			}
		} else if (c == CHARACTER_LIA) {
			if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_LIA) != null)) {
				return GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_LIA);
			}
			else {
				return character1Texture;
			}
		} else if (c == CHARACTER_LOKI) {
			if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_LOKI) != null)) {
				return GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_LOKI);
			}
			else {
				return character2Texture;
			}
		} else if (c == CHARACTER_HYBRID) {
			if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_HYBRID) != null)) {
				return GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_HYBRID);
			}
			else {
				return character3Texture;
			}
		} else if (c == CHARACTER_IMPERATOR) {
			if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_IMPERATOR) != null)) {
				return GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_IMPERATOR);
			}
			else {
				return character4Texture;
			}
		} else if (c == CHARACTER_ALIANA) {
			if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_ALIANA) != null)) {
				return GameSpace.instance.customCharacters.GetCharacterImage(CHARACTER_ALIANA);
			}
			else {
				return character5Texture;
			}
		} else if (c == 6) {
			if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterImage(6) != null)) {
				return GameSpace.instance.customCharacters.GetCharacterImage(6);
			}
			else {
				return character6Texture;
			}
		} else if (c == 7) {
			if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterImage(7) != null)) {
				return GameSpace.instance.customCharacters.GetCharacterImage(7);
			}
			else {
				return character7Texture;
			}
		} else {
			if ((GameSpace.instance != null) && (GameSpace.instance.customCharacters.GetCharacterImage(7) != null)) {
				return GameSpace.instance.customCharacters.GetCharacterImage(7);
			}
			else {
				return character7Texture;
			}
		}
	}
	
	public void Show() {
		NGUITools.SetActive(gameObject, true);
		messageDialogManagerShowing = true;

		// Assigning currentMessage to itself reruns the setter so labels and buttons match the
		// current list; with an empty list this hides the dialog again at once.
		currentMessage = currentMessage;
	}
	
	public void Hide() {
		NGUITools.SetActive(gameObject, false);
		messageDialogManagerShowing = false;
		
		// Runs on every hide, including when the setter closes the dialog after the last message.
		if (GameSpace.instance != null) {
			GameSpace.instance.MessageDialogClosed();
		}
	}
	
	public void ClearMessages() {
		messages.Clear();
		
		// On the now-empty list this goes through the setter's past-end path, so clearing also
		// hides the dialog and notifies GameSpace.
		currentMessage = 0;
	}
	
	public void AddMessage(Message m) {
		messages.Add(m);
	}
	
	public void AddMessage(int character, string message) {
		// A character of 8 or more is dropped without adding anything; negative values are kept
		// and clamped to 0 by Message.
		if (character < 8) {
			messages.Add(new Message(character, message));
		}
	}
	
	public void RemoveMessage(Message m) {
		messages.Remove(m);
	}
	
	/// <summary>
	/// Moves m one place toward the front: B in [A, B, C] gives [B, A, C]. The first item, or one
	/// not in the list, stays put.
	/// </summary>
	public void MoveMessageDown(Message m) {
		int index = messages.IndexOf(m);
		if (index > 0) {
			messages.Remove(m);
			messages.Insert(index-1, m);
		}
	}

	/// <summary>
	/// Moves m one place toward the back: B in [A, B, C] gives [A, C, B]. The last item, or one not
	/// in the list, stays put.
	/// </summary>
	public void MoveMessageUp(Message m) {
		int index = messages.IndexOf(m);
		if ((index >= 0) && (index < messages.Count-1)) {
			messages.Remove(m);
			messages.Insert(index+1, m);
		}
	}
	
	public class Message {
		private int _character;
		public string message;
		
		public Message() {
		}
		
		public Message(int character, string message) {
			this.character = character;
			this.message = message;
		}
		
		/// <summary>
		/// Clamped to 0 to 7 on every set, so the editor's arrow buttons stop at the ends instead
		/// of wrapping.
		/// </summary>
		public int character {
			get {
				return _character;
			}
			set {
				_character = value;
				
				if (_character < 0) {
					_character = 0;
				} else if (_character > 7) {
					_character = 7;
				}
			}
		}
		
		public System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc) {
			return XMLHelper.WriteNode(doc, "Message");
		}
		
		/// <summary>
		/// Writes the character and text as child nodes "c" and "m" of a "Message" element; ReadXML
		/// reads the same two names.
		/// </summary>
		public System.Xml.XmlNode WriteXML(System.Xml.XmlNode doc) {
			System.Xml.XmlElement root = (System.Xml.XmlElement)GetXMLRoot(doc);

			XMLHelper.WriteNode(root, "c", character);
			XMLHelper.WriteNode(root, "m", message);
			
			return root;
		}

		public virtual void ReadXML(XmlNode node) {
			character = XMLHelper.ReadIntNode(node, "c");
			message = XMLHelper.ReadStringNode(node, "m");
		}
	}

	/// <summary>
	/// Draws the IMGUI editor for the list and returns true only in the call where Close was
	/// clicked. The close row is placed in the bottom 20 pixels of the window.
	/// </summary>
	public bool ShowEditGUI(int PROPERTIES_WINDOW_WIDTH, int PROPERTIES_WINDOW_HEIGHT, bool showClose = true) {
		
		bool closePressed = false;
		
		GUILayout.BeginArea(new Rect(0, PROPERTIES_WINDOW_HEIGHT - 20, PROPERTIES_WINDOW_WIDTH, 20));
		GUILayout.BeginHorizontal();
		
		if (showClose && GUILayout.Button("Close")) {
			closePressed = true;
		}
		
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		
		if (GUILayout.Button("Add Message")) {
			AddMessage(CHARACTER_ABRAXIS, "Type message here.");
		}
		
		conversationScrollPos = GUILayout.BeginScrollView(conversationScrollPos, GUILayout.Height(PROPERTIES_WINDOW_HEIGHT - 105));
		GUIStyle buttonStyle = new GUIStyle(GUI.skin.button);
		buttonStyle.margin = new RectOffset(0,0,2,0);
		buttonStyle.padding = new RectOffset(0,0,0,0);
		buttonStyle.contentOffset = new Vector2(-1,0);
		
		// Edits chosen inside the loop are applied after it, because changing the list while
		// foreach walks it throws InvalidOperationException.
		Message removeMessage = null;
		Message moveDownMessage = null;
		Message moveUpMessage = null;
		foreach (Message message in messages) {
			
			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical(GUILayout.Width(65));
			GUIStyle s = new GUIStyle(GUI.skin.box);
			s.margin = new RectOffset(0,0,0,0);
			s.padding = new RectOffset(0,0,0,0);
			GUILayout.Box(GetTexture(message.character), s, GUILayout.Width(64), GUILayout.Height(64));
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("<-", buttonStyle, GUILayout.Width(31))) {
				message.character--;
			}
			if (GUILayout.Button("->", buttonStyle, GUILayout.Width(31))) {
				message.character++;
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();

			// A null text is replaced with an empty string so the text area always has a string to
			// edit.
			if (message.message == null) {
				message.message = string.Empty;
			}
			message.message = GUILayout.TextArea(message.message);
			
			GUILayout.BeginVertical(GUILayout.Width(24));
			
			if (GUILayout.Button("x", buttonStyle, GUILayout.Width(17))) {
				removeMessage = message;
			}
			
			// UP is handled by MoveMessageDown, which moves the message toward the front; DN is
			// handled by MoveMessageUp, which moves it toward the back.
			if (GUILayout.Button("UP", buttonStyle, GUILayout.Width(22))) {
				moveDownMessage = message;
			}

			if (GUILayout.Button("DN", buttonStyle, GUILayout.Width(22))) {
				moveUpMessage = message;
			}
			
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
		
		if (removeMessage != null) {
			RemoveMessage(removeMessage);
		}
		
		if (moveDownMessage != null) {
			MoveMessageDown(moveDownMessage);
		}
		
		if (moveUpMessage != null) {
			MoveMessageUp(moveUpMessage);
		}
		
		return closePressed;
	}
	
	public System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc) {
		return XMLHelper.WriteNode(doc, "Messages");
	}

	public System.Xml.XmlNode WriteXML(System.Xml.XmlNode doc) {
		System.Xml.XmlElement root = (System.Xml.XmlElement)GetXMLRoot(doc);
		
		foreach (Message m in messages) {
			m.WriteXML(root);
		}

		return root;
	}
	
	/// <summary>
	/// Replaces the list with one message per child node of node, without checking element names.
	/// Clearing first also hides the dialog, as ClearMessages does.
	/// </summary>
	public void ReadXML(XmlNode node) {
		ClearMessages();
		
		foreach (XmlNode messageNode in node.ChildNodes) {
			Message message = new Message();
			message.ReadXML(messageNode);
			AddMessage(message);
		}
	}
}
