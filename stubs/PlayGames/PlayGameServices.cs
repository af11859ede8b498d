// Stand-in for the Play Games plugin's calls (sign-in, cloud data); each answers through GPGManager on a later frame.
using System.Collections.Generic;

public static class PlayGameServices
{
	/// <summary>
	/// The one account on the device, set by the host; null when there is none.
	/// </summary>
	public static GPGPlayerInfo DeviceAccount;

	/// <summary>
	/// Whether the device reaches the servers, set by the host; while not, cloud calls fail.
	/// </summary>
	public static bool IsOnline = true;

	/// <summary>
	/// What the servers hold, by player id and cloud key; it outlives the app. The host may read it, or
	/// write what another device left there.
	/// </summary>
	public static readonly Dictionary<string, Dictionary<int, string>> ServerCloudData = new Dictionary<string, Dictionary<int, string>>();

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

	public static void loadCloudDataForKey(int _key, bool _useRemoteDataForConflictResolution)
	{
		GPGManager.Answer(() =>
		{
			string data = null;
			string error = CloudError();
			if (error == null && !PlayerCloudData().TryGetValue(_key, out data))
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
			string error = CloudError();
			if (error != null)
			{
				GPGManager.Raise(nameof(GPGManager.updateCloudDataForKeyFailedEvent), error);
				return;
			}

			PlayerCloudData()[_key] = _data;
			GPGManager.Raise(nameof(GPGManager.updateCloudDataForKeySucceededEvent), _key, _data);
		});
	}

	public static void deleteCloudDataForKey(int _key, bool _useRemoteDataForConflictResolution)
	{
		GPGManager.Answer(() =>
		{
			string error = CloudError();
			if (error == null && !PlayerCloudData().Remove(_key))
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

	private static string CloudError()
	{
		if (GPGManager.Instance.m_player == null)
		{
			return c_signInRequiredError;
		}
		return IsOnline ? null : c_networkError;
	}

	private static Dictionary<int, string> PlayerCloudData()
	{
		string playerId = GPGManager.Instance.m_player.playerId;
		if (!ServerCloudData.ContainsKey(playerId))
		{
			ServerCloudData[playerId] = new Dictionary<int, string>();
		}
		return ServerCloudData[playerId];
	}
}
