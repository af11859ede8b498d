using UnityEngine;

[AddComponentMenu("Tests/AsyncGUITest")]
public class AsyncGUITest : MonoBehaviour
{
	GameManager m_gameManager = null;
	TurnBasedMatchManager m_turnBasedMatchManager = null;

	/// <summary>
	/// Both managers stay null if no RaceControl object exists, and then the handlers do nothing.
	/// </summary>
	void Start()
	{
		// Get some needed references
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if (raceControl != null)
		{
			m_gameManager = raceControl.GetComponent<GameManager>();
			m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();
		}

		// Init event handlers
		if (m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnGotoMatchEvent += OnGotoMatch;
		}
	}

	/// <summary>
	/// Unsubscribes so the manager can't call into this destroyed object.
	/// </summary>
	void OnDestroy()
	{
		// Remove event handlers
		if (m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnGotoMatchEvent -= OnGotoMatch;
		}
	}

	void OnBackSelected()
	{
		// Return to main menu
		if (m_gameManager != null)
		{
			m_gameManager.OnOptionsReturnToMainMenu();
			// Cleared so repeated presses return to the menu only once.
			m_gameManager = null;
		}
	}

	void OnFindMatchSelected()
	{
		// Tell the TurnBasedMatchManager to find our match
		if (m_turnBasedMatchManager != null && m_turnBasedMatchManager.IsSupported)
		{
			Debug.Log("Async: Finding match");
			m_turnBasedMatchManager.FindMatch();
		}
	}

	/// <summary>
	/// OnGotoMatch
	/// 
	/// Callback for when we receive a TurnBasedMatchStarted
	/// </summary>
	void OnGotoMatch()
	{
		Debug.Log("Multiplay: Started new match");

		// A match with no races yet, on our turn, goes to track selection. Anything else goes to
		// the match view.
		if (m_turnBasedMatchManager.CurrentMatchData.NumRaces == 0 &&
			m_turnBasedMatchManager.IsCurrentPlayersTurn())
		{
			Application.LoadLevel("AsyncLevelSelectTest");
		}
		else
		{
			Application.LoadLevel("AsyncMatchViewTest");
		}
	}
}
