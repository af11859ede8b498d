/// <summary>
/// How a track is laid out for a race.
/// </summary>
public class RaceLayout
{
	public enum Variant
	{
		Standard
	}
}
