// Stand-in for the analytics service: an event is logged, not sent.
public static class Analytics
{
	/// <summary>
	/// The event's name, then its parameters as key, value pairs.
	/// </summary>
	public static void LogEvent(string _eventName, params string[] _keysAndValues)
	{
		System.Text.StringBuilder text = new System.Text.StringBuilder("Analytics: " + _eventName);
		for (int i = 0; i + 1 < _keysAndValues.Length; i += 2)
		{
			text.AppendFormat(" {0}={1}", _keysAndValues[i], _keysAndValues[i + 1]);
		}
		UnityEngine.Debug.Log(text.ToString());
	}
}
