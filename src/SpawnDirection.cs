/// <summary>
/// Four spawn directions whose underlying values are 0, 90, 180 and 270.
/// </summary>
public enum spawnDirection
{
    rot1 = 0,
    rot2 = 90,
    rot3 = 180,
    rot4 = 270
}
