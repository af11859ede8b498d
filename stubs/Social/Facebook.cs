// Stand-in for the Facebook plugin for Android: init, and the manager object that would deliver its events (the game listens to none).
using UnityEngine;

public static class FacebookAndroid
{
	public static void init(string _appId)
	{
		Debug.Log("Facebook: initialised for app " + _appId);
	}
}

public class FacebookManager : MonoBehaviour
{
}
