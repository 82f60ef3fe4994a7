/*
 * A queue that drops its oldest items on Enqueue once it holds more than limit; GetEnumerator lets
 * foreach walk it oldest first.
 */
using System;
using System.Collections.Generic;

public class FixedSizedQueue<T>
{
	private Queue<T> queue = new Queue<T>();

	private int limit;

	public FixedSizedQueue(int limit)
	{
		this.limit = limit;
	}

	public void Clear()
	{
		queue.Clear();
	}

	public void Enqueue(T item)
	{
		queue.Enqueue(item);
		while (queue.Count > limit)
		{
			queue.Dequeue();
		}
	}

	public IEnumerator<T> GetEnumerator()
	{
		return queue.GetEnumerator();
	}
}
