/*
 * Mirrors the Android debug state for iOS. Initialization only flags IAPController. A buy reports
 * success for the requested id without contacting the store. A restore reports every
 * non-consumable in IOSInAppPurchaseManager's product list by its Id, then fires the completion
 * callback.
 */
using UnityEngine;

/// <summary>
/// For Ios devices, and using IOSNative
/// https://assetstore.unity.com/packages/tools/integration/in-app-purchase-system-v2-109799
/// </summary>
public class IosIapDebugState : IIapState
{
    public IosIapDebugState()
    {
    }

    public void InitializeStore()
    {
        Debug.Log("Debug Store Initiated");
        IAPController.Instance.IsInitialized = true;
    }

    /// <summary>
    /// Nothing is validated, so any id passed in is handed straight to the success callback.
    /// </summary>
    public void BuyProduct(string productSKU)
    {
        Debug.Log("Debug Buy Product");

        //Send callback
        if (IAPController.Instance.OnSuccessIAP != null)
            IAPController.Instance.OnSuccessIAP(productSKU);
    }

    public void RestorePurchases()
    {
        foreach (IOSProductTemplate p in IOSInAppPurchaseManager.Instance.Products)
        {
            // Products are passed to per-product handlers by Id; consumables are skipped, and no
            // purchase check is made.
            if (p.ProductType == ISN_InAppType.NonConsumable)
            {
                Debug.Log("Loaded nonconsumable product: " + p.DisplayName);

                if (IAPController.Instance.OnSuccessfulRestorePerProduct != null)
                    IAPController.Instance.OnSuccessfulRestorePerProduct(p.Id);
            }
        }

        //Send callback
        if (IAPController.Instance.OnSuccessfulRestoreOfProductsPurchased != null)
            IAPController.Instance.OnSuccessfulRestoreOfProductsPurchased();
    }
}
