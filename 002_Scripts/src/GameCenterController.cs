/*
 * Screen controller for the GameCenter page. Entering the screen reports the FindGameCenterScreen
 * achievement. Loading processes the page's GUI package with GameCenterComponents and registers a
 * callback that moves those components off screen once the UI has loaded. Every other interface
 * member is empty, and dragging is reported as unsupported.
 */
using Assets.Scripts;
using Assets.Scripts.UI.Controllers;
using UnityEngine;

public class GameCenterController : IScreenController
{
    public GameCenterController()
    {}

    public void EnteringScreen(MasterController baseController)
    {
        GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.FindGameCenterScreen);
    }

    public void ExitingScreen(MasterController baseController)
    {}

    public void OnLoad(MasterController baseController)
    {
        GameObject game = baseController.LoadGuiPackage("GameCenter");
        baseController.ProcessGuiPackage(baseController.GameCenterComponents, game);

        // Deferred until the UI has loaded, so the components are moved only after loading has
        // finished.
        baseController.AddOnUiLoadedCallback(() => MasterController.MoveOffScreen(baseController.GameCenterComponents));
    }

    public void OnExit(MasterController baseController)
    {}

    public bool SupportsDragging
    {
        get { return false; }
    }

    public void OnMouseDrag(MasterController baseController, float xDragThisFrame)
    {
    }

    public void OnMouseDragStart(MasterController baseController)
    {
    }

    public void OnMouseDragStop(MasterController baseController)
    {
    }

    public void Update(MasterController baseController)
    {}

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
