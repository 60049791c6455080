// Stand-in for the Android immersive-mode plug-in (ImmersiveMode, global namespace): remembers whether the current
// activity has been registered; Clear, or a reset of the device, forgets it.
using UnityEngine;

public class ImmersiveMode
{
    private static bool s_ActivityAdded;

    static ImmersiveMode()
    {
        StandIn.Device.Resetting += () => s_ActivityAdded = false;
    }

    public static bool ContainsCurrentActivity()
    {
        return s_ActivityAdded;
    }

    public static void AddCurrentActivity()
    {
        s_ActivityAdded = true;
        Debug.Log("[immersive] activity added");
    }

    public static void Clear()
    {
        s_ActivityAdded = false;
        Debug.Log("[immersive] cleared");
    }
}
