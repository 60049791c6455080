/*
 * Loads the pause screen's GUI package into PauseComponents and moves them off screen once the UI
 * has loaded. Every other handler is empty.
 */
using Assets.Scripts.UI.Controllers;
using UnityEngine;

public class PauseController : IScreenController
{
    public void EnteringScreen(MasterController baseController)
    {
       
    }

    public void ExitingScreen(MasterController baseController)
    {
       
    }

    public void OnLoad(MasterController baseController)
    {
        GameObject pauseScreen = baseController.LoadGuiPackage("Pause");

        // Uses the overload without a name dictionary, so no components are flagged.
        baseController.ProcessGuiPackage(baseController.PauseComponents, pauseScreen);

        // Deferred until all screens have loaded, so the pause screen starts hidden.
        baseController.AddOnUiLoadedCallback(() =>
            MasterController.MoveOffScreen(baseController.PauseComponents));
    }

    public void OnExit(MasterController baseController)
    {
    }


    public bool SupportsDragging{ get{ return false;} }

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
