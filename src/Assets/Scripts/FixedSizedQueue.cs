using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FixedSizedQueue<T>
{
	public FixedSizedQueue(int a0)
	{
	}

	public void Clear()
	{
		throw new System.NotImplementedException();
	}

	public void Enqueue(string a0)
	{
		throw new System.NotImplementedException();
	}

	public IEnumerator<T> GetEnumerator()
	{
		throw new System.NotImplementedException();
	}
}
