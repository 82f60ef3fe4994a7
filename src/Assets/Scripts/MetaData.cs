using System.Collections.Generic;
using UnityEngine;

// Values kept on an object by name (a ghost's "owner", an info panel's unit).
public class MetaData : MonoBehaviour
{
	private Dictionary<string, object> data = new Dictionary<string, object>();

	public void Add(string key, object value)
	{
		data[key] = value;
	}

	public object Get(string key)
	{
		object value;
		return data.TryGetValue(key, out value) ? value : null;
	}

	public void Clear()
	{
		data.Clear();
	}
}
