/*
 * Empty subclass that adds no behaviour to InAppPurchaseManager.
 */
using UnityEngine;

[AddComponentMenu("In App Purchase/iOS Manager")]
public class InAppPurchaseManager_iOS : InAppPurchaseManager
{
}
