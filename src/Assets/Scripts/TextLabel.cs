/*
 * Shows text through a TextMesh, with four child TextMesh copies drawn in borderColor to form an
 * outline. Setting text updates all five meshes. GetLabel makes a new label from the "TextLabel"
 * resource, placed at the origin.
 */
using UnityEngine;

public class TextLabel : MonoBehaviour
{
	public Color color = Color.white;
	public Color borderColor = Color.black;

	private string _text;
	public string text
	{
		get
		{
			return _text;
		}
		set
		{
			// Skips all five mesh writes when the text has not changed.
			if(value != _text)
			{
				_text = value;
				
				GetComponent<TextMesh>().text = _text;
				border.GetComponent<TextMesh>().text = _text;
				border2.GetComponent<TextMesh>().text = _text;
				border3.GetComponent<TextMesh>().text = _text;
				border4.GetComponent<TextMesh>().text = _text;
			}
		}
	}

	public static TextLabel GetLabel()
	{
		// Awake runs during Instantiate, so the colors are already applied by the time this
		// returns.
		return ((GameObject)GameObject.Instantiate(Resources.Load("TextLabel"), new Vector3(0,0,0), Quaternion.identity)).GetComponent<TextLabel>();
	}


	private Transform border;
	private Transform border2;
	private Transform border3;
	private Transform border4;
	private void Awake()
	{
		// Colors are read only here, so changing color or borderColor after Awake does not recolor
		// the label.
		transform.GetComponent<Renderer>().material.SetColor("_Color", color);
		
		// Every label needs these four named children, because the text setter writes to each one.
		border = transform.Find("BorderText");
		border2 = transform.Find("BorderText2");
		border3 = transform.Find("BorderText3");
		border4 = transform.Find("BorderText4");
		border.GetComponent<Renderer>().material.SetColor("_Color", borderColor);
		border2.GetComponent<Renderer>().material.SetColor("_Color", borderColor);
		border3.GetComponent<Renderer>().material.SetColor("_Color", borderColor);
		border4.GetComponent<Renderer>().material.SetColor("_Color", borderColor);
	}
}
