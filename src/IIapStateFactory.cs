/// <summary>
/// Factory that creates either a debug or a release IIapState implementation.
/// </summary>
public interface IIapStateFactory
{
    IIapState CreateDebugIapState();

    IIapState CreateReleaseIapState();
}
