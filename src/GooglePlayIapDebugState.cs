/*
 * Simulates purchasing on Android without contacting billing. Initialization only marks the shared
 * IAPController as initialized. A buy reports immediate success for the given SKU. A restore
 * reports every non-consumable product in the Android inventory as restored, then fires the
 * completion callback.
 */
using UnityEngine;

/// <summary>
/// For Android devices, and using GoogleIAPv3
/// https://assetstore.unity.com/packages/tools/input-management/google-in-app-purchases-gpip-v3-126075
/// </summary>
public class GooglePlayIapDebugState : IIapState
{
    public GooglePlayIapDebugState()
    {
    }

    public void InitializeStore()
    {
        Debug.Log("Debug Store Initiated");
        IAPController.Instance.IsInitialized = true;
    }

    /// <summary>
    /// No store call is made, so any SKU, even an unknown one, is reported as a success.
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
        foreach (GoogleProductTemplate p in AndroidInAppPurchaseManager.Instance.Inventory.Products)
        {
            // Only the product type is checked, not whether the product was bought; consumables
            // are never reported.
            if (p.ProductType == AN_InAppType.NonConsumable)
            {
                Debug.Log("Loaded nonconsumable product: " + p.Title);

                if (IAPController.Instance.OnSuccessfulRestorePerProduct != null)
                    IAPController.Instance.OnSuccessfulRestorePerProduct(p.SKU);
            }
        }

        //Send callback
        if (IAPController.Instance.OnSuccessfulRestoreOfProductsPurchased != null)
            IAPController.Instance.OnSuccessfulRestoreOfProductsPurchased();
    }
}
