using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the store managers: the game's products, and a store that offers none of them.
/// </summary>
public class InAppPurchaseManager : MonoBehaviour
{
	public enum PurchaseStatus
	{
		Purchased,
		Error
	}

	public delegate void PurchaseEvent(PurchaseStatus _status);

	public List<ProductInfo> m_products = new List<ProductInfo>();

	protected bool m_isTrusted = true;
	protected PurchaseEvent m_callback;

	/// <summary>
	/// The store ids of the game's products.
	/// </summary>
	protected string[] ProductIDs
	{
		get
		{
			string[] ids = new string[m_products.Count];
			for (int i = 0; i < ids.Length; ++i)
			{
				ids[i] = m_products[i].ID;
			}
			return ids;
		}
	}

	protected virtual void OnDestroy()
	{
	}

	public virtual bool IsProductAvailable(ProductInfo _productInfo)
	{
		return false;
	}

	public virtual bool IsPurchased(ProductInfo _productInfo)
	{
		return false;
	}

	/// <returns>True if the purchase process is started.</returns>
	public virtual bool Purchase(ProductInfo _productInfo, PurchaseEvent _callback)
	{
		return false;
	}
}
