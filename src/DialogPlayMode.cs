/// <summary>
/// Two dialog play modes: Normal, which is the default zero value, and Line.
/// </summary>
public enum DialogPlayMode
{
    Normal,
    Line
}
