using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A behaviour whose live instances of T are kept in one list, each knowing its place in it.
/// </summary>
public class IndexedMonoBehaviour<T> : MonoBehaviour where T : IndexedMonoBehaviour<T>
{
	private static readonly List<T> s_instances = new List<T>();

	public int Index { get { return s_instances.IndexOf((T)this); } }

	protected void Awake()
	{
		s_instances.Add((T)this);
	}

	protected void Start()
	{
		// Nothing more to set up; derived classes call it as they call Awake.
	}

	protected void OnDestroy()
	{
		s_instances.Remove((T)this);
	}
}
