/*
 * A per-object key/value store. Add overwrites an existing key, Get returns null for a missing
 * key, and Clear empties it.
 */
using System.Collections.Generic;
using UnityEngine;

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
