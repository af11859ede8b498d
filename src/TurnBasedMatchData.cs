using System.Collections.Generic;

/// <summary>
/// What a turn-based match holds: its players and the races played in it, each with the players'
/// results. The race being played is the last one added.
/// </summary>
public class TurnBasedMatchData
{
	public enum TBRaceState
	{
		Waiting
	}

	public class PlayerData
	{
		public string PlayerID;
		public string Name;
	}

	public class PlayerResultsData
	{
		public string PlayerID;
		public int Position;
	}

	public class RaceEventData
	{
		public string RaceEventName;
		public int NumLaps;
		public bool Reversed;
		public RaceLayout.Variant Variant;
		public TBRaceState TBRaceState;
		public List<PlayerResultsData> PlayerResults = new List<PlayerResultsData>();

		public PlayerResultsData AddPlayerResultsData(string _playerID)
		{
			PlayerResultsData results = new PlayerResultsData();
			results.PlayerID = _playerID;
			PlayerResults.Add(results);
			return results;
		}
	}

	private List<PlayerData> m_players = new List<PlayerData>();
	private List<RaceEventData> m_races = new List<RaceEventData>();

	public int NumRaces
	{
		get
		{
			return m_races.Count;
		}
	}

	/// <summary>
	/// Null before the first race is added.
	/// </summary>
	public RaceEventData CurrentRace
	{
		get
		{
			return (m_races.Count > 0) ? m_races[m_races.Count - 1] : null;
		}
	}

	public RaceEventData AddRaceEventData(string _raceEventName)
	{
		RaceEventData race = new RaceEventData();
		race.RaceEventName = _raceEventName;
		m_races.Add(race);
		return race;
	}

	public bool HasDataForPlayer(string _playerID)
	{
		return FindPlayerData(_playerID) != null;
	}

	/// <summary>
	/// Null for a player the match has no data for.
	/// </summary>
	public PlayerData FindPlayerData(string _playerID)
	{
		return m_players.Find(_player => _player.PlayerID == _playerID);
	}

	public PlayerData AddPlayerData(string _playerID)
	{
		PlayerData player = new PlayerData();
		player.PlayerID = _playerID;
		m_players.Add(player);
		return player;
	}
}
