/// <summary>
/// Four object categories; Debug is zero, so it is the default value.
/// </summary>
public enum ObjectTypes
{
    Debug,
    Normal,
    Special,
    Important
}
