// Stand-in for the Android and iOS in-app purchase plug-ins, not the plug-ins themselves: no store
// is reached. Setup and product retrieval succeed; a purchase answers unpaid unless a test's own
// call to LetPurchaseThrough lets that product through once.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AN_InAppType
{
    Consumable,
    NonConsumable
}

public class GoogleProductTemplate
{
    public string SKU;
    public string Title;
    public AN_InAppType ProductType;
}

public class GooglePurchaseTemplate
{
    public string SKU;
}

public class AndroidInventory
{
    public List<GoogleProductTemplate> Products = new List<GoogleProductTemplate>();
    public List<GooglePurchaseTemplate> Purchases = new List<GooglePurchaseTemplate>();

    public bool IsProductPurchased(string SKU)
    {
        return Purchases.Exists(x => x.SKU == SKU);
    }
}

public class BillingResult
{
    public bool isSuccess;
    public int response;
    public string message;
    public GooglePurchaseTemplate purchase;
}

public class AndroidInAppPurchaseManager
{
    public const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;

    public static event Action<BillingResult> ActionBillingSetupFinished;
    public static event Action<BillingResult> ActionRetrieveProducsFinished;
    public static event Action<BillingResult> ActionProductPurchased;

    public static AndroidInAppPurchaseManager Instance { get; private set; } = new AndroidInAppPurchaseManager();

    readonly List<string> paid = new List<string>();

    public AndroidInventory Inventory { get; } = new AndroidInventory();

    internal static void Reset()
    {
        ActionBillingSetupFinished = null;
        ActionRetrieveProducsFinished = null;
        ActionProductPurchased = null;
        Instance = new AndroidInAppPurchaseManager();
    }

    /// <summary>A test's call: the next purchase of this product goes through.</summary>
    public void LetPurchaseThrough(string SKU)
    {
        paid.Add(SKU);
    }

    public void LoadStore()
    {
        ActionBillingSetupFinished?.Invoke(new BillingResult { isSuccess = true, message = "Setup successful." });
    }

    public void RetrieveProducDetails()
    {
        // No products reach Inventory.Products here; the real plug-in fills it with the store's
        // product details when retrieval succeeds.
        ActionRetrieveProducsFinished?.Invoke(new BillingResult { isSuccess = true, message = "Products retrieved." });
    }

    public void Purchase(string SKU)
    {
        var result = new BillingResult { purchase = new GooglePurchaseTemplate { SKU = SKU } };
        if (paid.Remove(SKU))
        {
            result.isSuccess = true;
            result.message = "Purchase successful.";
            Inventory.Purchases.Add(result.purchase);
            // Each successful purchase adds the SKU as its own title with a NonConsumable type,
            // whatever the product is; the real inventory takes titles and types from the store.
            Inventory.Products.Add(new GoogleProductTemplate { SKU = SKU, Title = SKU, ProductType = AN_InAppType.NonConsumable });
        }
        else
        {
            result.response = BILLING_RESPONSE_RESULT_USER_CANCELED;
            result.message = "Not paid: no store on this machine.";
        }
        ActionProductPurchased?.Invoke(result);
    }
}

public enum ISN_InAppType
{
    Consumable,
    NonConsumable
}

public class IOSProductTemplate
{
    public string Id;
    public string DisplayName;
    public ISN_InAppType ProductType;
}

public class IOSInAppPurchaseManager
{
    public static IOSInAppPurchaseManager Instance { get; } = new IOSInAppPurchaseManager();

    public List<IOSProductTemplate> Products { get; } = new List<IOSProductTemplate>();
}
