/*
 * Loads the title screen's GUI package into TitleComponents and moves it off screen once the UI
 * has loaded. While the title screen is updated, holding Escape quits the application.
 */
using Assets.Scripts.UI.Controllers;
using UnityEngine;

public class StartController : IScreenController
{
    public void EnteringScreen(MasterController baseController)
    {
       
    }

    public void ExitingScreen(MasterController baseController)
    {
      
    }

    public void OnLoad(MasterController baseController)
    {
        GameObject titleScreen = baseController.LoadGuiPackage("TitleScreen");

        // Uses the overload without a name dictionary, so no components are flagged.
        baseController.ProcessGuiPackage(baseController.TitleComponents, titleScreen);

        // Deferred until the whole UI has loaded, so the title screen starts hidden off screen.
        baseController.AddOnUiLoadedCallback(() =>
                                             MasterController.MoveOffScreen(baseController.TitleComponents));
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
        // GetKey is true on every frame the key is held, so Quit can be requested repeatedly until
        // the application closes. On Android the back button reports as Escape.
        if(Input.GetKey(KeyCode.Escape))
        {
            Application.Quit();
        }     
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
