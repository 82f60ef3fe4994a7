/*
 * Declares static callbacks for opening a file and for closing the file window.
 */
using UnityEngine;

public class CustomImagesHandlers : MonoBehaviour
{
	
	public static void OpenFile(string fileName)
    {	

	}

	public static void FileWindowClosed()
    {	

    }

}
