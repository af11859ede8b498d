// Stand-in for the Google Play billing plugin's purchase record and store listing.
public class GooglePurchase
{
	public string productId;
	public string developerPayload;
}

public class GoogleSkuInfo
{
	public string productId;
}
