/*
 * Empties the temporary chapter selection on start, so the selection screen opens with nothing
 * preselected.
 */
using UnityEngine;

public class ClearTempData : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		if(UserData.Instance) {
			UserData.Instance.TempData.Character = string.Empty;
			UserData.Instance.TempData.StoryLine = string.Empty;
			UserData.Instance.TempData.Chapter = string.Empty;
		}
	}
}
