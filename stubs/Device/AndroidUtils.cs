// Stand-in for the Android device's answers that the game asks for through its native plugin. The
// host sets them; by default Play services are there and the developer option is off.
public static class AndroidUtils
{
	public static bool IsGooglePlayServicesAvailable = true;

	/// <summary>
	/// The developer option "Don't keep activities".
	/// </summary>
	public static bool IsAlwaysFinishActivitiesEnabled = false;
}
