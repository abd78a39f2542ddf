using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class myUtilities
{
    /// <summary>
    /// True when the path ends with one of the names.
    /// </summary>
    public static bool checkforValid(string path, string[] names)
    {
        return !string.IsNullOrEmpty(path) && names.Any(name => path.EndsWith(name));
    }

    public static T[] getComponentsInChilds<T>(GameObject gameObject, bool includeInactive)
    {
        return gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    /// <summary>
    /// The whole numbers in the text in order: "8b" gives 8, "Prologue" none.
    /// </summary>
    public static List<int> getIntFromString(string text)
    {
        return Regex.Matches(text ?? string.Empty, @"\d+").Cast<Match>().Select(x => int.Parse(x.Value)).ToList();
    }

    public static int LimitToRange(int value, int min, int max)
    {
        return Mathf.Clamp(value, min, max);
    }

    public static List<T> RepeatedDefault<T>(int count)
    {
        return Enumerable.Repeat(default(T), count).ToList();
    }
}
