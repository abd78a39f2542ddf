/*
 * Keeps one facial expression object active out of a list and, after each frame's updates, applies
 * eye, mouth and wink flags to that expression's sprites. SetActiveMood switches the objects and
 * records CurrentActiveMood. LateUpdate reads that index together with the state booleans, which
 * other components set. ExecuteInEditMode lets this run in the editor too.
 */
using UnityEngine;

[System.Serializable]
public class MoodsMaster
{
	[SerializeField]
	public GameObject Mood;
	public SpriteRenderer OpenEyeSprite;
	public SpriteRenderer OpenMouthSprite;
	public SpriteRenderer CloseMouthSprite;

	/// <summary>
	/// Only the open eye and open mouth sprites are required. The closed mouth sprite is optional
	/// and is checked separately before use.
	/// </summary>
	public bool isReady()
	{
		if(OpenEyeSprite && OpenMouthSprite)
		{ 
			return true; 
		}
		return false;
	}
}
[System.Serializable]
[ExecuteInEditMode]
public class Moods : MonoBehaviour
{
	[SerializeField]
	public MoodsMaster[] AvailableMoods;

	public bool currentOpenEyeState = true;
	public bool currentOpenMouthState;
	public SpriteRenderer WinkSprite;
	public bool currentWinkSpriteState = false;
	public int CurrentActiveMood;



	/// <summary>
	/// An out-of-range index returns with nothing changed, so the previous mood stays shown. With
	/// bState false, the chosen mood is hidden as well, yet it is still recorded as current.
	/// </summary>
	public void SetActiveMood(int moodIndex, bool bState = true)
	{
		if(moodIndex < 0 || moodIndex >= AvailableMoods.Length)
		{
			return;
		}
		for (int i = 0; i < AvailableMoods.Length; i++)
		{
			if (i == moodIndex)
			{ 
				AvailableMoods[i].Mood.SetActive(bState);
				CurrentActiveMood = i;
			}
			else
			{ 
				AvailableMoods[i].Mood.SetActive(false);
			}
		}
	}

	// Workaround for DisplayingName Character Stats
	public void PreSetCurrentMoodIndex(int index)
	{ 
		// Only records the index, clamped to the list, without toggling any object. For example, 5
		// with three moods stores 2.
		CurrentActiveMood = Mathf.Clamp(index, 0, AvailableMoods.Length - 1);
	}
				
	void LateUpdate()
	{
		if(AvailableMoods[CurrentActiveMood] != null && AvailableMoods[CurrentActiveMood].Mood.activeInHierarchy)
		{
			if(AvailableMoods[CurrentActiveMood].isReady())
			{ 
				AvailableMoods[CurrentActiveMood].OpenEyeSprite.enabled = currentOpenEyeState;
				AvailableMoods[CurrentActiveMood].OpenMouthSprite.enabled = currentOpenMouthState;
				if(AvailableMoods[CurrentActiveMood].CloseMouthSprite)
				{ 
					// The closed mouth always takes the inverse of the open mouth flag, so at most
					// one of the two shows.
					AvailableMoods[CurrentActiveMood].CloseMouthSprite.enabled = ! currentOpenMouthState;
				}
			}

			// The wink sprite is only updated while the current mood object is active in the
			// hierarchy.
			if(WinkSprite)
			{ 
				WinkSprite.enabled = currentWinkSpriteState;
			}
		}
	}


}
