/*
 * Two static methods, OpenFile and FileWindowClosed, both with empty bodies.
 */
using UnityEngine;

public class TextureButtonHandlers : MonoBehaviour
{
	public static void OpenFile(string fileName)
	{ }
	
	public static void FileWindowClosed()
	{ }
}
