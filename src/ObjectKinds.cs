/// <summary>
/// Two object kinds, Text and Button; Text is the default zero value.
/// </summary>
public enum ObjectKinds
{
    Text,
    Button
}
