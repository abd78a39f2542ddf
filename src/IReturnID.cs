/// <summary>
/// Contract for objects that expose an unsigned integer identifier.
/// </summary>
public interface IReturnID
{
    uint GetID();
}
