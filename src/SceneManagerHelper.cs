/*
 * Delays scene changes so listeners can react first. Each public method starts a coroutine that
 * raises onChangingScene, waits SceneLoadFadeTime seconds, then passes the request to
 * SceneManager.Instance.
 */
using UnityEngine;
using System.Collections;

public class SceneManagerHelper : MonoBehaviour {
	[TooltipAttribute("only for some event binding case!!")]
	public string overrideSceneName;
	
	/// <summary>
	/// Seconds between raising onChangingScene and the actual scene change.
	/// </summary>
	public float SceneLoadFadeTime = 1.0f;
	
	public event EventNotification onChangingScene;
	
	public void ChangeScene(int sceneIndex) {
		StartCoroutine(eChangeScene(sceneIndex));
	}
	
	public void ChangeSceneByName(string sceneName) {
		StartCoroutine(eChangeSceneByName(sceneName));
	}
	
	public void LoadLastScene() {
		StartCoroutine(eLoadLastScene());
	}
	
	public void ReloadScene() {
		StartCoroutine(eReloadScene());
	}
	
	public void StartGame(string message) {
		// Unlike the other methods, this changes straight to overrideSceneName, with no event and
		// no delay.
		SceneManager.Instance.ChangeSceneByName(overrideSceneName);
	}
	
	IEnumerator eChangeScene(int sceneIndex) {
		onChangeScene();
		yield return new WaitForSeconds(SceneLoadFadeTime);

		SceneManager.Instance.ChangeScene(sceneIndex);
	}
	
	IEnumerator eChangeSceneByName(string sceneName) {
		onChangeScene();
		yield return new WaitForSeconds(SceneLoadFadeTime);

		SceneManager.Instance.ChangeSceneByName(sceneName);
	}
	
	IEnumerator eLoadLastScene() {
		onChangeScene();
		yield return new WaitForSeconds(SceneLoadFadeTime);

		SceneManager.Instance.LoadLastScene();
	}
	
	IEnumerator eReloadScene() {
		onChangeScene();
		yield return new WaitForSeconds(SceneLoadFadeTime);

		SceneManager.Instance.ReloadScene();
	}
	
	void onChangeScene() {
		if(onChangingScene != null) {
			onChangingScene();
		}
	}
}
