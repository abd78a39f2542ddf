/// <summary>
/// Portrait actions; Unknown is zero, so a field that is never set reads as Unknown.
/// </summary>
public enum PortraitAction
{
    Unknown,
    FadeIn,
    FadeOut,
    Move,
    Shake,
    Jump,
    Appear
}
