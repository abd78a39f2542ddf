/// <summary>
/// Nine portrait positions, including near and out-of variants; Unknown is the zero default.
/// </summary>
public enum PortraitPosition
{
    Unknown,
    Center,
    CenterNear,
    Left,
    LeftNear,
    Right,
    RightNear,
    OutOfLeft,
    OutOfRight
}
