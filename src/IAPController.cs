using UnityEngine;

/// <summary>
/// Hands purchases and restores to the store state the factory gives: the release state unless
/// this is a debug build. The states report back through the delegate fields.
/// </summary>
public class IAPController : MonoBehaviour
{
    public static IAPController Instance;

    public bool IsInitialized;
    public EventNotification<string> OnSuccessIAP;
    public EventNotification<int, string> OnFailIAP;
    public EventNotification<string> OnSuccessfulRestorePerProduct;
    public EventNotification OnSuccessfulRestoreOfProductsPurchased;
    public EventNotification<int, string> OnFailRestoreRestoreOfProductsPurchased;

    private IIapState iapState;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        IIapStateFactory factory = new IapStateFactory();
        iapState = Debug.isDebugBuild ? factory.CreateDebugIapState() : factory.CreateReleaseIapState();
    }

    void Start()
    {
        iapState.InitializeStore();
    }

    public void BuyProduct(string productId)
    {
        iapState.BuyProduct(productId);
    }

    public void RestorePurchases()
    {
        iapState.RestorePurchases();
    }
}
