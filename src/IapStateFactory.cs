/*
 * Debug states follow the platform, iOS on iPhone players and Google Play elsewhere, while the
 * release state is Google Play on every platform.
 */
using UnityEngine;

public class IapStateFactory : IIapStateFactory
{
    public IIapState CreateDebugIapState()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return new IosIapDebugState();
        }
        return new GooglePlayIapDebugState();
    }

    public IIapState CreateReleaseIapState()
    {
        return new GooglePlayIapReleaseState();
    }
}
