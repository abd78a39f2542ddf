using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A part of a lens prefab; DeactivateEffect fades its sprite out and turns the part off.
/// </summary>
public class LensHelper : MonoBehaviour
{
    public float FadeOutTime = 0.5f;

    public IEnumerator DeactivateEffect()
    {
        var effect = GetComponent<SpriteRenderer>();
        if (effect)
        {
            yield return effect.DOFade(0, FadeOutTime).WaitForCompletion();
        }
        gameObject.SetActive(false);
    }
}
