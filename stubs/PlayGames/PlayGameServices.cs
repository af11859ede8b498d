// Stand-in for the Play Games plugin's calls (sign-in, achievements, leaderboards, their screens, cloud data); each answers through GPGManager on a later frame.
using System.Collections.Generic;
using UnityEngine;

public static class PlayGameServices
{
	/// <summary>
	/// The one account on the device, set by the host; null when there is none.
	/// </summary>
	public static GPGPlayerInfo DeviceAccount;

	/// <summary>
	/// Whether the device reaches the servers, set by the host; while not, calls to them fail.
	/// </summary>
	public static bool IsOnline = true;

	/// <summary>
	/// What the servers hold, by player id and cloud key; it outlives the app. The host may read it, or
	/// write what another device left there.
	/// </summary>
	public static readonly Dictionary<string, Dictionary<int, string>> ServerCloudData = new Dictionary<string, Dictionary<int, string>>();

	/// <summary>
	/// Each player's achievements on the servers, by player id and achievement id: true once unlocked,
	/// false while only revealed. It outlives the app.
	/// </summary>
	public static readonly Dictionary<string, Dictionary<string, bool>> ServerAchievements = new Dictionary<string, Dictionary<string, bool>>();

	/// <summary>
	/// Each player's best score on the servers, by leaderboard id and player id. It outlives the app.
	/// </summary>
	public static readonly Dictionary<string, Dictionary<string, long>> ServerScores = new Dictionary<string, Dictionary<string, long>>();

	/// <summary>
	/// The leaderboards set up with lower scores better, as the host names them; the others rank higher scores first.
	/// </summary>
	public static readonly HashSet<string> LowToHighLeaderboards = new HashSet<string>();

	private const string c_signInRequiredError = "2";
	private const string c_networkError = "6";
	private const string c_keyNotFoundError = "2002";

	/// <summary>
	/// The licence check always refuses; then a silent sign-in with the device's account.
	/// </summary>
	public static void init(string _clientId, bool _requestAppStateScope, bool _fetchMetadataAfterAuthentication, bool _pauseUnityWhileShowingFullScreenViews)
	{
		GPGManager.Answer(() => GPGManager.Raise(nameof(GPGManager.licenseCheckFailedEvent)));
		authenticate();
	}

	public static void authenticate()
	{
		GPGManager.Answer(() =>
		{
			GPGManager.Instance.m_player = DeviceAccount;
			if (DeviceAccount != null)
			{
				Debug.Log(string.Format("Play Games: toast ({0}): welcome back {1}", GPGManager.Instance.m_welcomeBackToast, DeviceAccount.name));
				GPGManager.Raise(nameof(GPGManager.authenticationSucceededEvent), DeviceAccount.name);
			}
			else
			{
				GPGManager.Raise(nameof(GPGManager.authenticationFailedEvent), "No account on the device");
			}
		});
	}

	/// <summary>
	/// The signed-in player, or null.
	/// </summary>
	public static GPGPlayerInfo getLocalPlayerInfo()
	{
		return GPGManager.Instance.m_player;
	}

	/// <summary>
	/// Signs the player out, as the player does from Play Games' screens.
	/// </summary>
	public static void signOut()
	{
		GPGManager.Answer(() =>
		{
			GPGManager.Instance.m_player = null;
			GPGManager.Raise(nameof(GPGManager.userSignedOutEvent));
		});
	}

	public static void setAchievementToastSettings(GPGToastPlacement _placement, int _offset)
	{
		GPGManager.Instance.m_achievementToast = _placement + ", " + _offset;
	}

	public static void setWelcomeBackToastSettings(GPGToastPlacement _placement, int _offset)
	{
		GPGManager.Instance.m_welcomeBackToast = _placement + ", " + _offset;
	}

	public static void unlockAchievement(string _achievementId, bool _showsCompletionNotification)
	{
		GPGManager.Answer(() =>
		{
			string error = ServerError();
			if (error != null)
			{
				GPGManager.Raise(nameof(GPGManager.unlockAchievementFailedEvent), _achievementId, error);
				return;
			}

			Dictionary<string, bool> achievements = PlayerData(ServerAchievements);
			bool newlyUnlocked = !achievements.ContainsKey(_achievementId) || !achievements[_achievementId];
			achievements[_achievementId] = true;
			if (newlyUnlocked && _showsCompletionNotification)
			{
				Debug.Log(string.Format("Play Games: toast ({0}): achievement unlocked {1}", GPGManager.Instance.m_achievementToast, _achievementId));
			}
			GPGManager.Raise(nameof(GPGManager.unlockAchievementSucceededEvent), _achievementId, newlyUnlocked);
		});
	}

	/// <summary>
	/// Shows a hidden achievement to the player; an unlocked one stays unlocked.
	/// </summary>
	public static void revealAchievement(string _achievementId)
	{
		GPGManager.Answer(() =>
		{
			string error = ServerError();
			if (error != null)
			{
				GPGManager.Raise(nameof(GPGManager.revealAchievementFailedEvent), _achievementId, error);
				return;
			}

			Dictionary<string, bool> achievements = PlayerData(ServerAchievements);
			if (!achievements.ContainsKey(_achievementId))
			{
				achievements[_achievementId] = false;
			}
			GPGManager.Raise(nameof(GPGManager.revealAchievementSucceededEvent), _achievementId);
		});
	}

	/// <summary>
	/// The servers keep the player's best score on the leaderboard.
	/// </summary>
	public static void submitScore(string _leaderboardId, long _score)
	{
		GPGManager.Answer(() =>
		{
			string error = ServerError();
			if (error != null)
			{
				GPGManager.Raise(nameof(GPGManager.submitScoreFailedEvent), _leaderboardId, error);
				return;
			}

			Dictionary<string, long> scores = Entry(ServerScores, _leaderboardId);
			string playerId = GPGManager.Instance.m_player.playerId;
			bool newBest = !scores.ContainsKey(playerId) || Compare(_leaderboardId, _score, scores[playerId]) < 0;
			if (newBest)
			{
				scores[playerId] = _score;
			}
			Dictionary<string, object> report = new Dictionary<string, object>() { { "leaderboardId", _leaderboardId }, { "score", _score }, { "newBest", newBest } };
			GPGManager.Raise(nameof(GPGManager.submitScoreSucceededEvent), _leaderboardId, report);
		});
	}

	/// <summary>
	/// The leaderboard's best scores, best first, ranked from 1; the servers keep all-time scores only.
	/// </summary>
	public static void loadScoresForLeaderboard(string _leaderboardId, GPGLeaderboardTimeScope _timeScope, bool _isSocial, bool _personalWindow)
	{
		GPGManager.Answer(() =>
		{
			string error = ServerError();
			if (error != null)
			{
				GPGManager.Raise(nameof(GPGManager.loadScoresFailedEvent), _leaderboardId, error);
				return;
			}

			List<GPGScore> scores = new List<GPGScore>();
			Dictionary<string, long> board;
			if (ServerScores.TryGetValue(_leaderboardId, out board))
			{
				foreach (KeyValuePair<string, long> entry in board)
				{
					scores.Add(new GPGScore() { leaderboardId = _leaderboardId, playerId = entry.Key, value = entry.Value });
				}
			}
			scores.Sort((_lhs, _rhs) => Compare(_leaderboardId, _lhs.value, _rhs.value));
			for (int i = 0; i < scores.Count; ++i)
			{
				scores[i].rank = i + 1;
			}
			GPGManager.Raise(nameof(GPGManager.loadScoresSucceededEvent), scores);
		});
	}

	public static void showAchievements()
	{
		Debug.Log("Play Games: shows the achievements screen");
	}

	public static void showLeaderboard(string _leaderboardId, GPGLeaderboardTimeScope _timeScope)
	{
		Debug.Log(string.Format("Play Games: shows the leaderboard screen of {0} ({1})", _leaderboardId, _timeScope));
	}

	public static void showLeaderboards()
	{
		Debug.Log("Play Games: shows the leaderboards screen");
	}

	public static void loadCloudDataForKey(int _key, bool _useRemoteDataForConflictResolution)
	{
		GPGManager.Answer(() =>
		{
			string data = null;
			string error = ServerError();
			if (error == null && !PlayerData(ServerCloudData).TryGetValue(_key, out data))
			{
				error = c_keyNotFoundError;
			}

			if (error != null)
			{
				GPGManager.Raise(nameof(GPGManager.loadCloudDataForKeyFailedEvent), error);
			}
			else
			{
				GPGManager.Raise(nameof(GPGManager.loadCloudDataForKeySucceededEvent), _key, data);
			}
		});
	}

	public static void setStateData(string _data, int _key)
	{
		GPGManager.Answer(() =>
		{
			string error = ServerError();
			if (error != null)
			{
				GPGManager.Raise(nameof(GPGManager.updateCloudDataForKeyFailedEvent), error);
				return;
			}

			PlayerData(ServerCloudData)[_key] = _data;
			GPGManager.Raise(nameof(GPGManager.updateCloudDataForKeySucceededEvent), _key, _data);
		});
	}

	public static void deleteCloudDataForKey(int _key, bool _useRemoteDataForConflictResolution)
	{
		GPGManager.Answer(() =>
		{
			string error = ServerError();
			if (error == null && !PlayerData(ServerCloudData).Remove(_key))
			{
				error = c_keyNotFoundError;
			}

			if (error != null)
			{
				GPGManager.Raise(nameof(GPGManager.deleteCloudDataForKeyFailedEvent), error);
			}
			else
			{
				GPGManager.Raise(nameof(GPGManager.deleteCloudDataForKeySucceededEvent), _key.ToString());
			}
		});
	}

	private static string ServerError()
	{
		if (GPGManager.Instance.m_player == null)
		{
			return c_signInRequiredError;
		}
		return IsOnline ? null : c_networkError;
	}

	/// <summary>
	/// The signed-in player's part of what the servers keep.
	/// </summary>
	private static Dictionary<TKey, TValue> PlayerData<TKey, TValue>(Dictionary<string, Dictionary<TKey, TValue>> _server)
	{
		return Entry(_server, GPGManager.Instance.m_player.playerId);
	}

	/// <summary>
	/// The servers' part under the id, made on first use.
	/// </summary>
	private static Dictionary<TKey, TValue> Entry<TKey, TValue>(Dictionary<string, Dictionary<TKey, TValue>> _server, string _id)
	{
		if (!_server.ContainsKey(_id))
		{
			_server[_id] = new Dictionary<TKey, TValue>();
		}
		return _server[_id];
	}

	/// <summary>
	/// Below zero when the first score ranks above the second on the leaderboard.
	/// </summary>
	private static int Compare(string _leaderboardId, long _lhs, long _rhs)
	{
		return LowToHighLeaderboards.Contains(_leaderboardId) ? _lhs.CompareTo(_rhs) : _rhs.CompareTo(_lhs);
	}
}
