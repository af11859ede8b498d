public static class AppSettings
{
	/// <summary>
	/// The app's licence key from the Google Play console (base64 RSA public key).
	/// </summary>
	public const string AndroidPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
}
