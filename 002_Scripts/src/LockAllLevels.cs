/*
 * Single-click button that locks every level in WorldData, resets its other stored preferences and
 * reloads the currently loaded scene.
 */
using Assets.Scripts;
using UnityEngine;

public class LockAllLevels : MyButton
{
    public LockAllLevels()
        : base(true)
    {}

    protected override void OnClickConcrete(MasterController controller)
    {
        WorldData.LockAllLevels();
        WorldData.ResetOtherPrefs();
        Application.LoadLevel(Application.loadedLevelName);
    }
}
