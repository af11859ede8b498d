// Stand-in for the Google Play billing plugin's manager object and the store behind it. Nobody
// pays here: billing is supported where Google Play is, the queried products are listed, the
// account owns only what it bought, and a purchase fails unless a test arms it to succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIABManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	// Raised only by a consume call, which the game does not make.
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	private static GoogleIABManager s_instance;
	private static bool s_bound;
	private static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();
	private static bool s_nextPurchaseSucceeds;
	private static string s_nextPurchasePayload;

	private readonly List<Action> m_answers = new List<Action>();

	/// <summary>
	/// Test use only: the next purchase is paid for, and the store answers with the given
	/// developer payload (null: the one the purchase sent).
	/// </summary>
	internal static void SucceedNextPurchaseForTests(string _developerPayload)
	{
		s_nextPurchaseSucceeds = true;
		s_nextPurchasePayload = _developerPayload;
	}

	internal static void Bind()
	{
		s_bound = AndroidUtils.IsGooglePlayServicesAvailable;
		if (s_bound)
		{
			Later(() => { if (billingSupportedEvent != null) billingSupportedEvent(); });
		}
		else
		{
			Later(() => { if (billingNotSupportedEvent != null) billingNotSupportedEvent("Billing service unavailable on device."); });
		}
	}

	/// <summary>
	/// Answers nothing more: what is still to come is dropped.
	/// </summary>
	internal static void Unbind()
	{
		s_bound = false;
		if (s_instance != null)
		{
			s_instance.m_answers.Clear();
		}
	}

	internal static void QueryInventory(string[] _skus)
	{
		if (!s_bound)
		{
			Later(() => { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent("Billing service is not bound."); });
			return;
		}
		List<GoogleSkuInfo> skus = new List<GoogleSkuInfo>();
		List<GooglePurchase> purchases = new List<GooglePurchase>();
		foreach (string sku in _skus)
		{
			skus.Add(new GoogleSkuInfo() { productId = sku });
			purchases.AddRange(s_owned.FindAll(owned => owned.productId == sku));
		}
		Later(() => { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); });
	}

	internal static void Purchase(string _sku, string _developerPayload)
	{
		if (!s_bound || !s_nextPurchaseSucceeds)
		{
			string error = s_bound ? "User canceled: the purchase was not paid." : "Billing service is not bound.";
			Later(() => { if (purchaseFailedEvent != null) purchaseFailedEvent(error); });
			return;
		}
		GooglePurchase purchase = new GooglePurchase() { productId = _sku, developerPayload = s_nextPurchasePayload ?? _developerPayload };
		s_nextPurchaseSucceeds = false;
		s_owned.Add(purchase);
		string data = string.Format("{{\"productId\":\"{0}\",\"developerPayload\":\"{1}\"}}", purchase.productId, purchase.developerPayload);
		Later(() =>
		{
			// Nothing here holds Google's signing key, so the signature is empty.
			if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(data, string.Empty);
			if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
		});
	}

	/// <summary>
	/// Queues an answer for the manager's next Update, making the manager on first use.
	/// </summary>
	private static void Later(Action _answer)
	{
		if (s_instance == null)
		{
			GameObject gameObject = new GameObject("GoogleIABManager");
			DontDestroyOnLoad(gameObject);
			s_instance = gameObject.AddComponent<GoogleIABManager>();
		}
		s_instance.m_answers.Add(_answer);
	}

	private void Update()
	{
		Action[] answers = m_answers.ToArray();
		m_answers.Clear();
		foreach (Action answer in answers)
		{
			answer();
		}
	}
}
