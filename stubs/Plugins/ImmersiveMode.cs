// Stand-in for the Android immersive-mode plug-in (ImmersiveMode, global namespace): remembers whether the current
// activity has been registered; Clear forgets it.
using UnityEngine;

public class ImmersiveMode
{
    private static bool s_ActivityAdded;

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
