// Stand-in for the Twitter plugin for Android: init, and the manager object whose Update raises twitterInitializedEvent on a later frame.
using System;
using UnityEngine;

public static class TwitterAndroid
{
	public static void init(string _consumerKey, string _consumerSecret)
	{
		TwitterAndroidManager.Instance.m_initCalledAt = Time.time;
	}
}

public class TwitterAndroidManager : MonoBehaviour
{
	public static event Action twitterInitializedEvent;

	private static TwitterAndroidManager s_instance;

	/// <summary>
	/// When init was called; NaN when no answer is due.
	/// </summary>
	internal float m_initCalledAt = float.NaN;

	static TwitterAndroidManager()
	{
		// A new process starts with no listeners.
		Host.Restarted += () => twitterInitializedEvent = null;
	}

	internal static TwitterAndroidManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				new GameObject("TwitterAndroidManager").AddComponent<TwitterAndroidManager>();
			}
			return s_instance;
		}
	}

	private void Awake()
	{
		s_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void Update()
	{
		if (m_initCalledAt < Time.time)
		{
			m_initCalledAt = float.NaN;
			if (twitterInitializedEvent != null)
			{
				twitterInitializedEvent();
			}
		}
	}
}
