/*
 * Test screen for the current turn-based match. Start shows the current race name and hides the
 * take-turn button when it is not this player's turn. Take Turn finds or creates the player's
 * entry in the shared match data and records a first-place result for the current race. Delete
 * asks the manager to remove the current match and logs a failure.
 */
using UnityEngine;

[AddComponentMenu("Tests/AsyncMatchViewTest")]
public class AsyncMatchViewTest : MonoBehaviour
{
	GameManager m_gameManager = null;
	SocialManager m_socialManager = null;
	TurnBasedMatchManager m_turnBasedMatchManager = null;

	public SpriteText m_levelNameLabel = null;
	public GameObject m_takeTurnButton = null;
	public GameObject m_deleteMatchButton = null;
	
	void Start()
	{
		// Get some needed references
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if (raceControl != null)
		{
			m_gameManager = raceControl.GetComponent<GameManager>();
			m_socialManager = raceControl.GetComponent<SocialManager>();
			m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();
		}

		// Initialize the view
		if (m_turnBasedMatchManager != null)
		{
			TurnBasedMatchData currentMatchData = m_turnBasedMatchManager.CurrentMatchData;
			Debug.Log( currentMatchData );
			TurnBasedMatchData.RaceEventData currentRaceData = currentMatchData.CurrentRace;
			if (currentRaceData != null)
			{ 
				// The label is set only when the match has a current race, so a match with none
				// keeps the label's existing text.
				m_levelNameLabel.Text = currentRaceData.RaceEventName;
			}

			// If it's not our turn, we shouldn't be able to take a turn
			if (!m_turnBasedMatchManager.IsCurrentPlayersTurn())
			{
				// SetActiveRecursively deactivates the button together with all its children.
				m_takeTurnButton.SetActiveRecursively(false);
			}
		}
	}

	void OnBackSelected()
	{
		// Return to main menu
		if (m_gameManager != null)
		{
			m_gameManager.OnOptionsReturnToMainMenu();
			m_gameManager = null;
		}
	}

	void OnTakeTurnSelected()
	{
		if (m_turnBasedMatchManager != null)
		{
			if (m_turnBasedMatchManager.IsCurrentPlayersTurn())
			{
				// Grab a reference to the shared match data object
				string currentPlayerID = m_socialManager.PlayerID;
				TurnBasedMatchData currentMatchData = m_turnBasedMatchManager.CurrentMatchData;
				
				// Add our player data if it doesn't exist
				TurnBasedMatchData.PlayerData currentPlayerData;
				// A player entry is created only once per player ID. The display name is copied
				// from the social alias only at creation.
				if (currentMatchData.HasDataForPlayer(currentPlayerID))
				{
					currentPlayerData = currentMatchData.FindPlayerData(currentPlayerID);
				}
				else
				{
					currentPlayerData = currentMatchData.AddPlayerData(currentPlayerID);
					currentPlayerData.Name = m_socialManager.PlayerAlias;
				}

				// Add some results
				TurnBasedMatchData.RaceEventData raceResultsData = currentMatchData.CurrentRace;
				if (raceResultsData != null)
				{
					// Adds a result row for this player to the current race only. If the match has
					// no current race, nothing is recorded.
					TurnBasedMatchData.PlayerResultsData playerResultsData = raceResultsData.AddPlayerResultsData(currentPlayerData.PlayerID);
					playerResultsData.Position = 1;
				}
			}
		}
	}

	void OnDeleteMatchSelected()
	{
		if (m_turnBasedMatchManager != null)
		{
			// RemoveCurrentMatch reports failure by returning false. Here that is only logged.
			if (!m_turnBasedMatchManager.RemoveCurrentMatch())
			{
				Debug.Log("Failed to remove match");
			}
		}
	}
}
