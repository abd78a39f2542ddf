/*
 * Drives real Android billing through AndroidInAppPurchaseManager events. InitializeStore
 * subscribes three handlers and loads the store. A successful billing setup requests product
 * details, and IAPController is marked initialized only when that retrieval succeeds. Purchases go
 * through the manager and end in OnPurchaseComplete, which reports either the purchased SKU or the
 * failure response and message. Restore walks the loaded inventory and reports each purchased SKU
 * before the completion callback.
 */
using UnityEngine;

/// <summary>
/// For Android devices, and using GoogleIAPv3
/// https://assetstore.unity.com/packages/tools/input-management/google-in-app-purchases-gpip-v3-126075
/// </summary>
public class GooglePlayIapReleaseState : IIapState
{
    /// <summary>
    /// This is set as soon as loading starts, not when products arrive. It stops a second call from
    /// subscribing the handlers again, which would make each billing event run its handler twice.
    /// </summary>
    public bool IsInitialized;
    /// <summary>
    /// Holds the inventory's purchase count, refreshed after product retrieval and after every
    /// purchase result; here it is only logged.
    /// </summary>
    private int purchasedCount;

    public GooglePlayIapReleaseState()
    {
    }

    public void InitializeStore()
    {
        if (IsInitialized)
            return;

        // Handlers are attached before LoadStore, so a setup result raised during that call is not
        // missed.
        AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinished;
        AndroidInAppPurchaseManager.ActionProductPurchased += OnPurchaseComplete;
        AndroidInAppPurchaseManager.Instance.LoadStore();

        Debug.Log("GooglePlay Store");
        IsInitialized = true;
    }

    public void BuyProduct(string productSKU)
    {
        Debug.Log("Release Buy Product");

        AndroidInAppPurchaseManager.Instance.Purchase(productSKU);
    }

    public void RestorePurchases()
    {
        foreach (GoogleProductTemplate p in AndroidInAppPurchaseManager.Instance.Inventory.Products)
        {
            Debug.Log("Loaded product: " + p.SKU);

            // Unlike the debug state, only products the inventory marks as purchased are reported,
            // whatever their type.
            if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(p.SKU))
            {
                Debug.Log("restored purchase done " + p.SKU);

                if (IAPController.Instance.OnSuccessfulRestorePerProduct != null)
                    IAPController.Instance.OnSuccessfulRestorePerProduct(p.SKU);
            }
        }

        //Send callback
        if (IAPController.Instance.OnSuccessfulRestoreOfProductsPurchased != null)
            IAPController.Instance.OnSuccessfulRestoreOfProductsPurchased();
    }

    private void OnBillingConnected(BillingResult result)
    {
        if (result.isSuccess)
        {
            AndroidInAppPurchaseManager.Instance.RetrieveProducDetails();
        }
        else
        {
            Debug.Log("(OB) Connection Responce: " + result.response + " " + result.message);
        }
    }

    /// <summary>
    /// This is the second step of initialization. If either setup or retrieval fails,
    /// IAPController.IsInitialized stays false, and calling InitializeStore again returns early
    /// because IsInitialized is already true.
    /// </summary>
    private void OnRetrieveProductsFinished(BillingResult result)
    {
        if (result.isSuccess)
        {
            IAPController.Instance.IsInitialized = true;
            purchasedCount = AndroidInAppPurchaseManager.Instance.Inventory.Purchases.Count;
            Debug.Log("Purchased Product Count: " + purchasedCount);
        }
        else
        {
            Debug.Log("(OR) Connection Responce: " + result.response + " " + result.message);
        }
    }

    private void OnPurchaseComplete(BillingResult result)
    {
        if (result.isSuccess)
        {
            Debug.Log("Product Purchase success " + result.response + " " + result.message);

            //Send callback
            if (IAPController.Instance.OnSuccessIAP != null)
                IAPController.Instance.OnSuccessIAP(result.purchase.SKU);
        }
        else
        {
            Debug.Log("Product Purchase Failed " + result.response + " " + result.message);

            if (IAPController.Instance.OnFailIAP != null)
                IAPController.Instance.OnFailIAP(result.response, result.message);
        }

        // Runs after success and failure alike, so the count reflects the inventory after each
        // attempt.
        purchasedCount = AndroidInAppPurchaseManager.Instance.Inventory.Purchases.Count;
    }
}
