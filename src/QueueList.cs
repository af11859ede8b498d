using System.Collections.Generic;

/// <summary>
/// A first-in, first-out queue kept in a list.
/// </summary>
public class QueueList<T>
{
	private List<T> m_items = new List<T>();

	public int Count
	{
		get
		{
			return m_items.Count;
		}
	}

	public void Enqueue(T _item)
	{
		m_items.Add(_item);
	}

	public T Dequeue()
	{
		T item = m_items[0];
		m_items.RemoveAt(0);
		return item;
	}
}
