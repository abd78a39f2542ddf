/// <summary>
/// Store operations: initialize the store, buy a product by SKU string, and restore purchases.
/// </summary>
public interface IIapState
{
    void BuyProduct(string productSKU);

    void InitializeStore();

    void RestorePurchases();
}
