/*
 * Drives the options screen. Each time the screen is entered, it reports an achievement. Loading
 * fetches the options GUI package, flags and destroys the lock-all and unlock-all buttons, and
 * points the current-language icon at the entry for the active locale. The components are then
 * registered and moved off screen once the UI has loaded; every other handler is empty.
 */
using Assets.Scripts.UI.Controllers;
using UnityEngine;

public class OptionController : IScreenController
{
    public void EnteringScreen(MasterController baseController)
    {
        // Reported on every entry, not just the first.
        Assets.Scripts.GameCenterManager.ReportComplete(Assets.Scripts.GameCenterManager.AchievementsEnum.FindOptionScreen, true);
    }

    public void ExitingScreen(MasterController baseController)
    {
       
    }

    public void OnLoad(MasterController baseController)
    {
        GameObject optionsScreen = baseController.LoadGuiPackage("Options");

        var optionsDictionary = new System.Collections.Generic.Dictionary<string, bool>();
        // Each name added with true is handed to ProcessGuiPackage with the screen.
        optionsDictionary.Add("OptionsUnlockAllButton", true);

        GameObject unlockAllButton = GameObject.Find("OptionsUnlockAllButton");
        // Unity defers Object.Destroy until the end of the frame, so this button still exists when
        // ProcessGuiPackage runs later in this same call.
        Object.Destroy(unlockAllButton);

        optionsDictionary.Add("OptionsLockAllButton", true);
        GameObject lockAll = GameObject.Find("OptionsLockAllButton");
        Object.Destroy(lockAll);

        // Must exist for the locale match below; if no SelectLocale matches, the icon keeps its
        // current inset.
        GameObject languageCurrent = GameObject.Find("LanguageCurrent"); 
        //Updates the current language icon
        foreach (var selectLocale in optionsScreen.GetComponentsInChildren<SelectLocale>())
        {
            // The first SelectLocale whose locale equals the active one is used, and the break
            // ignores any later matches.
            if (selectLocale.Locale == baseController.Locale)
            {
                // Copying the pixel inset shows the matching locale's image region on the
                // current-language icon.
                languageCurrent.guiTexture.pixelInset = selectLocale.gameObject.guiTexture.pixelInset;                    
                break;
            }
        }

       baseController.ProcessGuiPackage(baseController.OptionsComponents, optionsScreen, optionsDictionary);

        // Deferred until the whole UI has loaded, so the options screen starts off screen.
        baseController.AddOnUiLoadedCallback(() =>
                                             MasterController.MoveOffScreen(baseController.OptionsComponents));
    }

    public void OnExit(MasterController baseController)
    {
    }

    public bool SupportsDragging { get{ return false;} }

    public void OnMouseDrag(MasterController baseController, float xDragThisFrame)
    {}

    public void OnMouseDragStart(MasterController baseController)
    {}

    public void OnMouseDragStop(MasterController baseController)
    {}

    public void Update(MasterController baseController)
    {
        
    }

    public void UpdateAnimatingOn(MasterController baseController)
    {}

    public void OnShake(MasterController baseController)
    {}

    public void OnNewLevelLoaded(MasterController masterController)
    {
    }

    public void HideScreen(MasterController masterController)
    {
    }
}
