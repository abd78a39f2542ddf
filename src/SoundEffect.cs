/// <summary>
/// Prefixes the folder to a name: "Click" gives "SoundEffect/Click".
/// </summary>
public static class SoundEffect
{
    public static string GetSoundEffectPath(string name)
    {
        return "SoundEffect/" + name;
    }
}
