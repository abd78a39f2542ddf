/*
 * Restores earlier in-app purchases. While enabled it subscribes to the IAP controller's restore
 * events, and RestorePurchase shows a wait panel before starting the restore. Each restored
 * product is granted through user data, and at the end the wait panel gives way to a success or
 * failure panel. The restore flag saved in user data is set on success and cleared on failure.
 */
using UnityEngine;

public class RestorePurchaseController : MonoBehaviour {
	public GameObject IapWaitPanel;
	public GameObject IapSuccessPanel;
	public GameObject IapFailPanel;
	
	/// <summary>
	/// Guards against subscribing twice, since Start and OnEnable both register on first
	/// activation.
	/// </summary>
	private bool eventRegistered;
	
	void Start() {
		RegisterIapEvents();
	}
	
	void OnEnable() {
		RegisterIapEvents();
	}
	
	void OnDisable() {
		UnregisterIapEvents();
	}
	
	void RegisterIapEvents() {
		if(IAPController.Instance && !eventRegistered) {
			IAPController.Instance.OnSuccessfulRestorePerProduct += OnSuccessfulRestorePerProduct;
			IAPController.Instance.OnSuccessfulRestoreOfProductsPurchased += OnSuccessfulRestoreOfProductsPurchased;
			IAPController.Instance.OnFailRestoreRestoreOfProductsPurchased += OnFailRestoreRestoreOfProductsPurchased;
			eventRegistered = true;
			Debug.Log("restore event registed");
		}
	}
	
	void UnregisterIapEvents() {
		if(IAPController.Instance && eventRegistered) {
			IAPController.Instance.OnSuccessfulRestorePerProduct -= OnSuccessfulRestorePerProduct;
			IAPController.Instance.OnSuccessfulRestoreOfProductsPurchased -= OnSuccessfulRestoreOfProductsPurchased;
			IAPController.Instance.OnFailRestoreRestoreOfProductsPurchased -= OnFailRestoreRestoreOfProductsPurchased;
			eventRegistered = false;
		}
	}
	
	public void RestorePurchase() {
		StartCoroutine(RestorePurchaseCoroutine());
	}
	
	System.Collections.IEnumerator RestorePurchaseCoroutine() {
		if(IapWaitPanel) {
			IapWaitPanel.SetActive(true);
			// The short wait gives the wait panel time to appear before the restore is requested.
			yield return new WaitForSeconds(0.2f);
		}
		IAPController.Instance.RestorePurchases();
	}
	
	void OnSuccessfulRestorePerProduct(string productId) {
		if(UserData.Instance) {
			// Grants each product without saving; the completion handler saves once.
			UserData.Instance.PurchaseProduct(productId);
		}
	}
	
	void OnSuccessfulRestoreOfProductsPurchased() {
		if(UserData.Instance) {
			UserData.Instance.SaveData.RestoredPurchaseCalled = true;
			UserData.Instance.Save();
		}
		if(IapSuccessPanel) {
			IapSuccessPanel.SetActive(true);
		}
		if(IapWaitPanel) {
			IapWaitPanel.SetActive(false);
		}
	}
	
	void OnFailRestoreRestoreOfProductsPurchased(int ErrorCode, string ErrorDescription) {
		if(UserData.Instance) {
			UserData.Instance.SaveData.RestoredPurchaseCalled = false;
			UserData.Instance.Save();
		}
		if(IapWaitPanel) {
			IapWaitPanel.SetActive(false);
		}
		if(IapFailPanel) {
			IapFailPanel.SetActive(true);
		}
	}
}
