using UnityEngine;

/// <summary>
/// Finds the player's turn-based matches through Play Games and keeps the current one. On the
/// RaceControl object, with the SocialManager that signs the player in.
/// </summary>
[AddComponentMenu("Social/Turn Based Match Manager")]
public class TurnBasedMatchManager : MonoBehaviour
{
	/// <summary>
	/// Raised when a match starts; it is then the current match.
	/// </summary>
	public event System.Action OnGotoMatchEvent;

	private GPGTurnBasedMatch m_currentMatch;
	private TurnBasedMatchData m_currentMatchData = new TurnBasedMatchData();

	private void Awake()
	{
		GPGTurnBasedMultiplayer.matchStartedEvent += OnMatchStarted;
	}

	private void OnDestroy()
	{
		GPGTurnBasedMultiplayer.matchStartedEvent -= OnMatchStarted;
	}

	/// <summary>
	/// Play Games is there and the player is signed in.
	/// </summary>
	public bool IsSupported
	{
		get
		{
			SocialManager socialManager = GetComponent<SocialManager>();
			return socialManager != null && socialManager.IsGoogleGameServicesSupported && socialManager.IsPlayerAuthenticated;
		}
	}

	/// <summary>
	/// Empty while there is no current match.
	/// </summary>
	public TurnBasedMatchData CurrentMatchData
	{
		get
		{
			return m_currentMatchData;
		}
	}

	public void FindMatch()
	{
		GPGTurnBasedMultiplayer.createMatch();
	}

	public bool IsCurrentPlayersTurn()
	{
		return m_currentMatch != null && m_currentMatch.pendingParticipantId == GetComponent<SocialManager>().PlayerID;
	}

	/// <summary>
	/// Ends the current match; false when there is none or the service does not know it.
	/// </summary>
	public bool RemoveCurrentMatch()
	{
		if (m_currentMatch == null || !GPGTurnBasedMultiplayer.removeMatch(m_currentMatch.matchId))
		{
			return false;
		}

		m_currentMatch = null;
		m_currentMatchData = new TurnBasedMatchData();
		return true;
	}

	private void OnMatchStarted(GPGTurnBasedMatch _match)
	{
		m_currentMatch = _match;
		m_currentMatchData = new TurnBasedMatchData();
		if (OnGotoMatchEvent != null)
		{
			OnGotoMatchEvent();
		}
	}
}
