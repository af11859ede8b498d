/*
 * Android in-app purchasing built on the static GoogleIABManager events and GoogleIAB calls. Start
 * subscribes and initialises with the app's public key. A billing-supported reply triggers an
 * inventory query, whose results fill the SKU and purchase lists. Purchase runs a chain of checks,
 * stores a single pending callback and a random payload, and starts the purchase. The success and
 * failure handlers call that callback once and clear it, which lets the next purchase start.
 * OnDestroy unsubscribes and unbinds the service.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;

/// <summary>
/// OPMOBILE-2788.
/// In app purchasing for Android
/// </summary>
[AddComponentMenu("In App Purchase/Google Play")]
public class InAppPurchaseManager_GooglePlay : InAppPurchaseManager
{
    /// <summary>
    /// Static, so listeners need no reference to the manager. Raised only from OnPurchaseSucceeded,
    /// when the payload check passes.
    /// </summary>
    public static event System.Action<GooglePurchase> PurchaseVerifiedEvent;

    protected override void OnDestroy()
    {
        // Remove event handlers
        GoogleIABManager.billingSupportedEvent -= OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent -= OnBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailed;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= OnPurchaseCompleteAwaitingVerification;
        GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailed;

        GoogleIAB.unbindService();

        base.OnDestroy();
    }

    void Start()
    {
        // Add event handlers
        GoogleIABManager.billingSupportedEvent += OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnPurchaseCompleteAwaitingVerification;
        GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;

        GoogleIAB.init(AppSettings.AndroidPublicKey);
    }

    void OnApplicationPause(bool _pause)
    {
        if (_pause)
        {
            Log("InAppPurchaseManager_Android being paused");
        }
        else
        {
            Log("InAppPurchaseManager_Android resuming");
        }
    }

    void OnBillingSupported()
    {
        Log("Billing supported");
        m_billingEnabled = true;

        // Inventory is requested only once billing is confirmed. Until the reply arrives, both
        // lists stay empty.
        GoogleIAB.queryInventory(ProductIDs);
    }

    void OnBillingNotSupported(string _reason)
    {
        Log("Billing NOT supported: " + _reason);
        m_billingEnabled = false;
    }

    void OnQueryInventorySucceeded(List<GooglePurchase> _purchases, List<GoogleSkuInfo> _skus)
    {
        Log("OnQueryInventorySucceeded");
        m_skus = _skus;
        m_purchases = _purchases;
    }

    void OnQueryInventoryFailed(string _error)
    {
		Log("OnQueryInventoryFailed: " + _error);
        // Clearing this makes IsEnabled false, so Purchase and IsProductAvailable refuse until
        // billing is reported as supported again.
        m_billingEnabled = false;
    }

    void OnPurchaseCompleteAwaitingVerification(string _purchaseData, string _signature)
    {
        Log("OnPurchaseCompleteAwaitingVerification. " + "purchaseData: " + _purchaseData + ", signature: " + _signature);
    }

    void OnPurchaseSucceeded(GooglePurchase _purchase)
    {
        Log("OnPurchaseSucceeded: " + _purchase);

        // A payload mismatch leaves the status at Error. The pending callback still receives that
        // status and is cleared.
        PurchaseStatus status = PurchaseStatus.Error;

        // Check the developer payload to see if this purchase attempt was from this game
        if (m_developerPayload.Length == 0 || m_developerPayload == _purchase.developerPayload)
        {
            status = PurchaseStatus.Purchased;

            // If everything is good and we haven't checked this on the client, we can assume the purchased went through
            if (PurchaseVerifiedEvent != null)
                PurchaseVerifiedEvent(_purchase);
        }

        if (m_callback != null)
        {
            m_callback(status);
            m_callback = null;
        }
    }

    void OnPurchaseFailed(string _error)
    {
        Log("purchaseFailedEvent: " + _error);

        if (m_callback != null)
        {
            // Clearing the callback ends the pending attempt, so Purchase accepts a new one.
            m_callback(PurchaseStatus.Error);
            m_callback = null;
        }
    }

    void OnConsumePurchaseSucceeded(GooglePurchase _purchase)
    {
        Log("OnConsumePurchaseSucceeded: " + _purchase);
    }

    void OnConsumePurchaseFailed(string _error)
    {
        Log("OnConsumePurchaseFailed: " + _error);
    }


    /// <summary>
    /// Is the in-game product registered with the Platform.
    /// </summary>
    /// <param name="_productInfo"></param>
    /// <returns></returns>
    public override bool IsProductAvailable(ProductInfo _productInfo)
    {
        if (!IsEnabled)
            return false;

        // Linear match of store product IDs against the lowercased ProductInfo.ID. Before the
        // inventory query succeeds the list is empty, so the result is false.
        foreach (GoogleSkuInfo skuInfo in m_skus)
        {
            if (skuInfo.productId == _productInfo.ID)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Is the this product already purchased by the user. 
    /// </summary>
    /// <param name="_productInfo"></param>
    /// <returns></returns>
    public override bool IsPurchased(ProductInfo _productInfo)
    {
        // Unlike IsProductAvailable, this does not check IsEnabled. m_purchases is replaced only
        // by OnQueryInventorySucceeded, so a purchase made in this session is not in it.
        foreach (GooglePurchase purchaseInfo in m_purchases)
        {
            if (purchaseInfo.productId == _productInfo.ID)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Purchase the specified in-game product for an amount of money.
    /// </summary>
    /// <param name="_productInfo"></param>
    /// <param name="_callback"></param>
    /// <returns>True is purchase process is started.</returns>
    public override bool Purchase(ProductInfo _productInfo, PurchaseEvent _callback)
    {
        Log("Purchase requested");

        if (!IsEnabled)
            return false;

        // Task 011362 TTP 22867 Remove in-app purchase from native app as web version is available.
        if (AndroidUtils.IsAlwaysFinishActivitiesEnabled)
        {
            // When this Android setting is on, buying is refused with a dialog. No callback is
            // stored and the store is not called.
            Platform.ShowDialog(Language.Get("ID_IAPDisabled_Title"),
                Language.Get("ID_IAPDisabled_Desc"),
                null,
                Language.Get("ID_OK"),
                null);
            return false;
        }

        if (_productInfo.ID.Length == 0)
            return false;

        // Only allow once purchase attempt at a time
        if (m_callback != null)
            return false;

        if (IsPurchased(_productInfo))
        {
            Log("Trying to purchase already purchased product: " + _productInfo.ID);
            return false;
        }
        
        // Stored before the store call so that the result events find it.
        m_callback = _callback;

        Log("Purchasing product: " + _productInfo.ID);

        // Attach a payload so that we can verify it came back (security measure from Google) 
        m_developerPayload = GeneratePayload();
        GoogleIAB.purchaseProduct(_productInfo.ID, m_developerPayload);

        return true;
    }

    bool IsEnabled
    {
        // Both flags must be set. m_isTrusted is inherited, while m_billingEnabled follows the
        // billing and inventory replies.
        get { return m_isTrusted && m_billingEnabled; }
    }

    void Log(object _obj)
    {
    }

    string GeneratePayload()
    {
        // Sixteen random bytes from the cryptographic generator. BitConverter gives dash-separated
        // uppercase hex, so bytes 0x0A and 0xFF become "0A-FF" and then "0AFF", which makes a
        // 32-character string.
        byte[] bytes = new byte[16];
        RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
        rng.GetBytes(bytes);
        return System.BitConverter.ToString(bytes).Replace("-", "");
    }

    //------------------------------------------------------------------------//
    // Members

    bool m_billingEnabled = false;

    List<GoogleSkuInfo> m_skus = new List<GoogleSkuInfo>();
    List<GooglePurchase> m_purchases = new List<GooglePurchase>();

    string m_developerPayload;

    public string m_purchasedTestProduct;
    public string m_canceledTestProduct;
    public string m_refundedTestProduct;
    public string m_unavailableTestProduct;
}
