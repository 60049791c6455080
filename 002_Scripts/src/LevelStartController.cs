/*
 * Shows a level-start screen: OnLoad loads the LevelStart package and finds the "LevelName" text,
 * EnteringScreen fills it with the current level's name in the active locale, and Update goes to
 * the game page on any release of the primary mouse button or touch. The screen's elements are
 * queued to move off screen once the UI has loaded.
 */
using UnityEngine;

public class LevelStartController : Assets.Scripts.UI.Controllers.IScreenController
{
    private GUIText m_LevelNameText;

    public void EnteringScreen(MasterController baseController)
    {
        m_LevelNameText.text = baseController.LevelEngine.GetLevelName(baseController.Locale);
    }

    public void ExitingScreen(MasterController baseController)
    {
    }

    public void OnLoad(MasterController baseController)
    {
        GameObject levelStartScreen = baseController.LoadGuiPackage("LevelStart");
        baseController.ProcessGuiPackage(baseController.LevelStartComponents, levelStartScreen);

        // GameObject.Find searches the whole scene by name, so another active object named
        // "LevelName" could be picked instead.
        GameObject levelNameObject = GameObject.Find("LevelName");
        m_LevelNameText = levelNameObject.GetComponent<GUIText>();

        baseController.AddOnUiLoadedCallback(() => MasterController.MoveOffScreen(baseController.LevelStartComponents));
    }

    public void OnExit(MasterController baseController)
    {
    }

    #region 4 = Public/Inheritance-Based Methods

    #region 4.1 DetectCollision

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

    #endregion

    public void Update(MasterController baseController)
    {
        // GetMouseButtonUp is true only in the frame of the release, so the page load starts once.
        if (Input.GetMouseButtonUp(0))
        {
            baseController.LoadPage(MasterController.PageEnum.Game);
        }
    }

    public void UpdateAnimatingOn(MasterController baseController)
    {
    }

    public void OnShake(MasterController baseController)
    {
    }

    public void OnNewLevelLoaded(MasterController masterController)
    {
    }

    public void HideScreen(MasterController masterController)
    {
    }

    #endregion
}
