public static class Lens
{
    /// <summary>
    /// The lenses that have a prefab under Lens/Prefabs.
    /// </summary>
    public static string[] MappedNames = { "Rain", "Snow", "Sparkle" };
}
