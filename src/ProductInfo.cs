/*
 * Asset for one store product. ID is m_storeKitID in lowercase.
 */
using UnityEngine;

public class ProductInfo : ScriptableObject
{
	public string m_storeKitID;
	public string m_handlerMethod;
	public string m_revokeMethod;

	public string ID
	{
		get
		{
			// Lowercased here, so the store ID comparisons made through ID are against lowercase
			// text.
			return this.m_storeKitID.ToLower();
		}
	}
}
