/// <summary>
/// Boolean with a third state; its default zero value is Unknown, not False.
/// </summary>
public enum ThreeStateBoolean
{
    Unknown,
    False,
    True
}
