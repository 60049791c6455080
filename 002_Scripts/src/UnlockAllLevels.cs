/*
 * Single-click button that unlocks every level in WorldData and reloads the current scene; unlike
 * LockAllLevels, it does not call ResetOtherPrefs.
 */
using Assets.Scripts;
using UnityEngine;

public class UnlockAllLevels : MyButton
{
    public UnlockAllLevels() : base(true) { }		

    protected override void OnClickConcrete(MasterController controller)
    {
        WorldData.UnlockAllLevels();
        Application.LoadLevel(Application.loadedLevelName);
    }
}
