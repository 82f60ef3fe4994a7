/*
 * Passes an opened file's name to the editing overlay, which loads it as a unit image.
 */
using UnityEngine;

public class EditingOverlayHandlers : MonoBehaviour
{
	
	public static void OpenFile(string fileName)
    {	
		
		GameSpace.instance.editingOverlay.LoadUnitImage(fileName);

	}

	public static void FileWindowClosed()
    {	

    }

}
