// Stand-in for the Play Games plugin's manager object: made on first use, its Update raises the answers to PlayGameServices' calls on a later frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GPGManager : MonoBehaviour
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action licenseCheckFailedEvent;
	public static event Action userSignedOutEvent;

	public static event Action<string> loadCloudDataForKeyFailedEvent;
	public static event Action<int, string> loadCloudDataForKeySucceededEvent;
	public static event Action<string> updateCloudDataForKeyFailedEvent;
	public static event Action<int, string> updateCloudDataForKeySucceededEvent;
	public static event Action<string> clearCloudDataForKeyFailedEvent;
	public static event Action<string> clearCloudDataForKeySucceededEvent;
	public static event Action<string> deleteCloudDataForKeyFailedEvent;
	public static event Action<string> deleteCloudDataForKeySucceededEvent;

	public static event Action<string, string> unlockAchievementFailedEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> revealAchievementFailedEvent;
	public static event Action<string> revealAchievementSucceededEvent;
	public static event Action<string, string> submitScoreFailedEvent;
	public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
	public static event Action<string, string> loadScoresFailedEvent;
	public static event Action<List<GPGScore>> loadScoresSucceededEvent;

	private static GPGManager s_instance;

	private readonly List<KeyValuePair<float, Action>> m_answers = new List<KeyValuePair<float, Action>>();

	/// <summary>
	/// The signed-in player; the sign-in ends with the app, as the manager object does.
	/// </summary>
	internal GPGPlayerInfo m_player;

	/// <summary>
	/// Where the achievement and welcome-back toasts show.
	/// </summary>
	internal string m_achievementToast = "Top, 0";
	internal string m_welcomeBackToast = "Top, 0";

	static GPGManager()
	{
		// A new process starts with no listeners.
		Host.Restarted += () =>
		{
			foreach (FieldInfo field in typeof(GPGManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			{
				if (typeof(Delegate).IsAssignableFrom(field.FieldType))
				{
					field.SetValue(null, null);
				}
			}
		};
	}

	internal static GPGManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject gameObject = new GameObject("GPGManager");
				DontDestroyOnLoad(gameObject);
				s_instance = gameObject.AddComponent<GPGManager>();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Queues an answer; it runs in the manager's Update of a later frame.
	/// </summary>
	internal static void Answer(Action _answer)
	{
		Instance.m_answers.Add(new KeyValuePair<float, Action>(Time.time, _answer));
	}

	/// <summary>
	/// Raises the event of that name (use nameof) with the arguments.
	/// </summary>
	internal static void Raise(string _eventName, params object[] _arguments)
	{
		Delegate listeners = (Delegate)typeof(GPGManager).GetField(_eventName, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		if (listeners != null)
		{
			listeners.DynamicInvoke(_arguments);
		}
	}

	private void Update()
	{
		Predicate<KeyValuePair<float, Action>> isDue = _answer => _answer.Key < Time.time;
		List<KeyValuePair<float, Action>> due = m_answers.FindAll(isDue);
		m_answers.RemoveAll(isDue);
		foreach (KeyValuePair<float, Action> answer in due)
		{
			answer.Value();
		}
	}
}
