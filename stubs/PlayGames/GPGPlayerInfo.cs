// Stand-in for the Play Games plugin's player info.
public class GPGPlayerInfo
{
	public string playerId;
	public string name;
}
