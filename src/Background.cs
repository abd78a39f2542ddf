/// <summary>
/// Prefixes a background's name with "Background/" to form its Resources path.
/// </summary>
public static class Background
{
    public static string GetBackgroundPath(string name)
    {
        return "Background/" + name;
    }
}
