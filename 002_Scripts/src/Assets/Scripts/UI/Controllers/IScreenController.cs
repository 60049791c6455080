namespace Assets.Scripts.UI.Controllers
{
    // one page of the UI, driven by the MasterController
    public interface IScreenController
    {
        // after the page's elements start animating on
        void EnteringScreen(MasterController baseController);

        // before the page's elements animate off
        void ExitingScreen(MasterController baseController);

        // once, when the MasterController finishes loading
        void OnLoad(MasterController baseController);

        void OnExit(MasterController baseController);

        // only pages that support dragging get the drag calls
        bool SupportsDragging { get; }
        void OnMouseDrag(MasterController baseController, float xDragThisFrame);
        void OnMouseDragStart(MasterController baseController);
        void OnMouseDragStop(MasterController baseController);

        void Update(MasterController baseController);
        void UpdateAnimatingOn(MasterController baseController);
        void OnShake(MasterController baseController);
        void OnNewLevelLoaded(MasterController masterController);
        void HideScreen(MasterController masterController);
    }
}
