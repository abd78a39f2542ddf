/*
 * Runs in-app purchases. While enabled it listens to the IAP controller's success and failure
 * events, and BuyProduct shows a wait modal before asking for the product. A success grants and
 * saves the product in user data and replaces the wait modal with the success modal; a failure
 * replaces it with the failure modal.
 */
using UnityEngine;

public class StoreController : MonoBehaviour {
	public GameObject IapWaitModal;
	public GameObject IapSuccessModal;
	public GameObject IapFailModal;
	
	/// <summary>
	/// Prevents a second subscription when Start and OnEnable both run.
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
			IAPController.Instance.OnSuccessIAP += OnSuccessIAP;
			IAPController.Instance.OnFailIAP += OnFailIAP;
			eventRegistered = true;
			Debug.Log("Store controller event registered");
		}
	}
	
	void UnregisterIapEvents() {
		if(IAPController.Instance && eventRegistered) {
			IAPController.Instance.OnSuccessIAP -= OnSuccessIAP;
			IAPController.Instance.OnFailIAP -= OnFailIAP;
			eventRegistered = false;
		}
	}
	
	public void BuyProduct(string productId) {
		StartCoroutine(BuyProductCoroutine(productId));
	}

	System.Collections.IEnumerator BuyProductCoroutine(string productId) {
		if(IapWaitModal) {
			IapWaitModal.SetActive(true);
			// The short wait gives the wait modal time to show before the purchase request.
			yield return new WaitForSeconds(0.2f);
		}
		IAPController.Instance.BuyProduct(productId);
	}
	
	System.Collections.IEnumerator RestorePurchaseAndWaitForCompletion() {
		if(UserData.Instance && UserData.Instance.SaveData.RestoredPurchaseCalled == false) {
			IAPController.Instance.RestorePurchases();
			while(UserData.Instance.SaveData.RestoredPurchaseCalled == false) {
				yield return new WaitForSeconds(0.2f);
			}
		}
	}
	
	void OnSuccessIAP(string productID) {
		if(UserData.Instance) {
			// Saved here at once, since this is the only place the granted product is written.
			UserData.Instance.PurchaseProduct(productID);
			UserData.Instance.Save();
		}
		if(IapSuccessModal) {
			IapSuccessModal.SetActive(true);
		}
		if(IapWaitModal) {
			IapWaitModal.SetActive(false);
		}
	}
	
	void OnFailIAP(int ErrorCode, string ErrorDescription) {
		if(IapWaitModal) {
			IapWaitModal.SetActive(false);
		}
		if(IapFailModal) {
			IapFailModal.SetActive(true);
		}
	}
}
