// Stand-in for the Play Games plugin's score, toast placement and leaderboard time scope.
public class GPGScore
{
	public string leaderboardId;
	public string playerId;
	public long value;
	public long rank;
}

public enum GPGToastPlacement
{
	Top
}

public enum GPGLeaderboardTimeScope
{
	AllTime
}
