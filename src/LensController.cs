/*
 * Loads a lens prefab from Resources, instantiates it under Parent (or this object), and fades the
 * Parent's CanvasGroup in. When myUtilities.checkforValid rejects the path against
 * Lens.MappedNames, SetLens first tears down the current lens: helpers are deactivated one by one,
 * the group fades out over 0.8 s, instances are destroyed and state is cleared. Lenses and
 * LensHelpers otherwise keep growing across loads until such a teardown.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class LensController : MonoBehaviour {
    public GameObject Parent, latestLoadedLens;
    public string LensPath;

    public bool IsLoaded = false;
    private CanvasGroup LensCanvasGroup;
    private List<GameObject> Lenses;
    private List<LensHelper> LensHelpers;

    private void Start()
    {
        if(Parent)
        {
            LensCanvasGroup = Parent.GetComponent<CanvasGroup>();
        }
        // The lists are created here, so Start must run before SetLens is used.
        Lenses = new List<GameObject>();
        LensHelpers = new List<LensHelper>();
    }

    public void PlayLensShorthanded(string path)
    {
        // For example, "A/B" becomes "Lens/Prefabs/A/B".
        StartCoroutine(SetLens("Lens/Prefabs/" + path));
    }

    [ContextMenu("Activate Lens")]
    private void PlayLens()
    {
        StartCoroutine(SetLens(LensPath));
    }

    public IEnumerator SetLens(string path)
    {
        if (!myUtilities.checkforValid(path, Lens.MappedNames) && LensCanvasGroup)
        {
            if(LensHelpers.Count > 0)
            {
                foreach (LensHelper helper in LensHelpers)
                {
                    yield return StartCoroutine(helper.DeactivateEffect());
                }
                LensHelpers.Clear();
            }
                     
            yield return LensCanvasGroup.DOFade(0, 0.8f).WaitForCompletion();
            foreach (GameObject lens in Lenses)
            {
                if(lens != null)
                {
                    Destroy(lens);
                }         
            }
            Lenses.Clear();
            latestLoadedLens = null;
            IsLoaded = false;
        }
        yield return StartCoroutine(LoadLens(path));
        yield return new WaitForEndOfFrame();
        if (latestLoadedLens && LensCanvasGroup)
        {
            // The fade-in happens only if the load found a prefab.
            yield return LensCanvasGroup.DOFade(1, 1.5f).WaitForCompletion();
        }
    }

    private IEnumerator LoadLens(string path)
    {
        GameObject lens = null;
        LensPath = path;
        // An empty path loads nothing, which leaves IsLoaded false and skips the fade-in.
        if (string.IsNullOrEmpty(LensPath))
        {
            latestLoadedLens = null;
        }
        else
        {
            ResourceRequest request = Resources.LoadAsync<GameObject>(LensPath);
            yield return request;
            latestLoadedLens = request.asset as GameObject;
        }

        // UnityEngine.Object converts to bool, so this is true only when a prefab was loaded.
        IsLoaded = latestLoadedLens;
        if(latestLoadedLens)
        {
            lens = Instantiate(latestLoadedLens);
            Lenses.Add(lens);
            var helpers = myUtilities.getComponentsInChilds<LensHelper>(lens, true);
            foreach (var item in helpers)
            {
                if(item)
                {
                    LensHelpers.Add(item);
                }
                // Yields once per helper found, spreading the collection over frames.
                yield return true;
            }
        }


        if (lens)
        {
            // The instance stays inactive while it is reparented and reset, and alpha is zeroed
            // before reactivation, so it appears only through the fade in SetLens.
            lens.SetActive(false);
            lens.name = "Cool Graphics";
            lens.transform.SetParent(Parent ? Parent.transform : gameObject.transform, false);
            if (lens.GetComponent<RectTransform>())
            {
                lens.transform.localScale = new Vector3(1, 1, 1);
                lens.transform.localPosition = Vector3.zero;
            }

            // The group is looked up again; Parent, or this object if there is no Parent, must
            // carry a CanvasGroup.
            LensCanvasGroup = Parent ? Parent.GetComponent<CanvasGroup>() : GetComponent<CanvasGroup>();
            LensCanvasGroup.alpha = 0;
            lens.SetActive(true);
        }
    }

    public IEnumerator ShakeBackground()
    {
        // Punches Parent up 50 units over one second with vibrato 10 and elasticity 1; Parent must
        // have a RectTransform.
        var tween = (Parent.transform as RectTransform).DOPunchPosition(new Vector3(0, 50, 0), 1, 10, 1, false).SetEase(Ease.Linear);
        yield return tween.WaitForCompletion();
    }
}
