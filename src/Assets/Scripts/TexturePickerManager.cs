using UnityEngine;

public class TexturePickerManager
{
	public TexturePickerManager ()
	{}
}
