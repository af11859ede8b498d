// Stand-in for the Google Play billing plugin's calls; GoogleIABManager does the store's side.
public static class GoogleIAB
{
	public static void init(string _publicKey)
	{
		GoogleIABManager.Bind();
	}

	public static void unbindService()
	{
		GoogleIABManager.Unbind();
	}

	public static void queryInventory(string[] _skus)
	{
		GoogleIABManager.QueryInventory(_skus);
	}

	public static void purchaseProduct(string _sku, string _developerPayload)
	{
		GoogleIABManager.Purchase(_sku, _developerPayload);
	}
}
