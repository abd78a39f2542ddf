using UnityEngine;

public static class MDCustomAssetDatabase
{
    /// <summary>
    /// Reads the TextAsset of that name from Resources into a new T; data stays null when there is
    /// none.
    /// </summary>
    public static void LoadAsset<T>(out T data, string assetName) where T : class, ICSVReader, new()
    {
        data = null;
        var asset = Resources.Load<TextAsset>(assetName);
        if (asset == null)
        {
            Debug.LogWarning("asset not found: " + assetName);
            return;
        }
        data = new T();
        data.ParseCSV(asset.text);
    }
}
