// Stand-in for NGUI 2.x: BetterList<T>, the growable list that UIWidget.OnFill fills with vertices, UVs and colours.
using System.Collections.Generic;

public class BetterList<T>
{
	/// <summary>
	/// The items can't be read back here, unlike NGUI's BetterList, which exposes them through its
	/// buffer and size fields.
	/// </summary>
	private List<T> items = new List<T>();

	public void Add(T item)
	{
		items.Add(item);
	}
}
