/*
 * Loads one chapter script as text lines into Lines, which changes only when the load ends, so it
 * must be read after the coroutine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads a chapter script from Resources: Chapters/&lt;language&gt;/&lt;Character&gt;_&lt;StoryLine&gt;_&lt;Chapter&gt;,
/// empty parts left out, so the prologue is Chapters/&lt;language&gt;/Prologue.
/// </summary>
public class ChapterScriptReader : MonoBehaviour
{
    public string[] Lines = new string[0];

    public IEnumerator GetTextCoroutine(string character, string storyLine, string chapter, string language)
    {
        var parts = new List<string>();
        foreach (var part in new[] { character, storyLine, chapter })
        {
            if (!string.IsNullOrEmpty(part))
            {
                parts.Add(part);
            }
        }
        // Felix, Main, 1 and en give "Chapters/en/Felix_Main_1".
        var path = string.Format("Chapters/{0}/{1}", language, string.Join("_", parts.ToArray()));

        ResourceRequest request = Resources.LoadAsync<TextAsset>(path);
        yield return request;
        var script = request.asset as TextAsset;
        if (script)
        {
            // Carriage returns are dropped so CRLF files split like LF ones; a missing script
            // empties Lines rather than keeping the previous chapter's.
            Lines = script.text.Replace("\r", string.Empty).Split('\n');
        }
        else
        {
            Debug.LogWarning("chapter script not found: " + path);
            Lines = new string[0];
        }
    }
}
