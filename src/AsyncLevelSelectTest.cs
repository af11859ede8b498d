/*
 * Test screen that looks up the managers on the RaceControl-tagged object in Start. Back returns
 * to the main menu. Track1 appends a race event to the current match and opens the match view
 * scene.
 */
using UnityEngine;

[AddComponentMenu("Tests/AsyncLevelSelectTest")]
public class AsyncLevelSelectTest : MonoBehaviour
{
	GameManager m_gameManager = null;
	TurnBasedMatchManager m_turnBasedMatchManager = null;

	void Start()
	{
		// Get some needed references
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		// Without a RaceControl object both references stay null, so every handler does nothing.
		if (raceControl != null)
		{
			m_gameManager = raceControl.GetComponent<GameManager>();
			m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();
		}
	}

	void OnBackSelected()
	{
		// Return to main menu
		if (m_gameManager != null)
		{
			m_gameManager.OnOptionsReturnToMainMenu();
			// Cleared so that a second Back press does not call the main-menu transition again.
			m_gameManager = null;
		}
	}

	void OnTrack1Selected()
	{
		if (m_turnBasedMatchManager != null)
		{
			TurnBasedMatchData currentMatchData = m_turnBasedMatchManager.CurrentMatchData;
			// The new race gets fixed settings of five laps, not reversed, and the standard
			// variant. It starts in the Waiting state.
			TurnBasedMatchData.RaceEventData currentRaceData = currentMatchData.AddRaceEventData("Track1");
			currentRaceData.NumLaps = 5;
			currentRaceData.Reversed = false;
			currentRaceData.Variant = RaceLayout.Variant.Standard;
			currentRaceData.TBRaceState = TurnBasedMatchData.TBRaceState.Waiting;

			Application.LoadLevel("AsyncMatchViewTest");
		}
	}
}
