using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundController : MonoBehaviour
{
    public Image Image;

    /// <summary>
    /// Shows the Sprite at this Resources path; null clears the background.
    /// </summary>
    public IEnumerator SetBackground(string path)
    {
        if (path == null)
        {
            Image.sprite = null;
            yield break;
        }
        ResourceRequest request = Resources.LoadAsync<Sprite>(path);
        yield return request;
        Image.sprite = request.asset as Sprite;
    }
}
