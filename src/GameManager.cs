using UnityEngine;

/// <summary>
/// Runs the game from the RaceControl object, which it keeps across level loads.
/// </summary>
[AddComponentMenu("Game/Game Manager")]
public class GameManager : MonoBehaviour
{
	private const string c_mainMenuLevel = "MainMenu";

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void OnOptionsReturnToMainMenu()
	{
		Application.LoadLevel(c_mainMenuLevel);
	}
}
