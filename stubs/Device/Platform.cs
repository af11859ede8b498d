// Stand-in for the native platform plugin's dialog: it shows by logging what it would show.
using UnityEngine;

public static class Platform
{
	/// <summary>
	/// No one presses a button here, so _onButton is never called.
	/// </summary>
	public static void ShowDialog(string _title, string _message, string _cancelButton, string _okButton, System.Action<string> _onButton)
	{
		string buttons = ((_cancelButton != null) ? "[" + _cancelButton + "] " : string.Empty) + "[" + _okButton + "]";
		Debug.Log(string.Format("Dialog: {0}: {1} {2}", _title, _message, buttons));
	}
}
