// Stand-in for the Play Games plugin's turn-based match service; it answers through GPGManager on a later frame.
using System.Collections.Generic;
using UnityEngine;

public class GPGTurnBasedMatch
{
	public string matchId;

	/// <summary>
	/// The player whose turn it is.
	/// </summary>
	public string pendingParticipantId;
}

public static class GPGTurnBasedMultiplayer
{
	public static event System.Action<GPGTurnBasedMatch> matchStartedEvent;

	/// <summary>
	/// The matches the servers hold; they outlive the app.
	/// </summary>
	private static readonly Dictionary<string, GPGTurnBasedMatch> s_matches = new Dictionary<string, GPGTurnBasedMatch>();
	private static int s_matchCount = 0;

	/// <summary>
	/// A new match for the signed-in player, whose first turn is theirs.
	/// </summary>
	public static void createMatch()
	{
		GPGManager.Answer(() =>
		{
			GPGPlayerInfo player = PlayGameServices.getLocalPlayerInfo();
			if (player == null)
			{
				Debug.LogError("GPGTurnBasedMultiplayer: no player is signed in");
				return;
			}
			GPGTurnBasedMatch match = new GPGTurnBasedMatch() { matchId = "match" + (++s_matchCount), pendingParticipantId = player.playerId };
			s_matches.Add(match.matchId, match);
			if (matchStartedEvent != null)
			{
				matchStartedEvent(match);
			}
		});
	}

	/// <summary>
	/// Ends the match; false for a match the servers don't hold.
	/// </summary>
	public static bool removeMatch(string _matchId)
	{
		return s_matches.Remove(_matchId);
	}
}
