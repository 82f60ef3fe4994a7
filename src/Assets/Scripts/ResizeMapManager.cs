/*
 * A plain class, not a MonoBehaviour, holding only an empty constructor.
 */
using UnityEngine;

public class ResizeMapManager
{
	public ResizeMapManager ()
	{}
}
