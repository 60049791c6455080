/// <summary>
/// Single-click button that loads level select through LoadLevel, with -1 as the world and level
/// and no completion callback.
/// </summary>
public class GoToMainMenu : MyButton
{
    public GoToMainMenu()
        : base(true)
    { }

    protected override void OnClickConcrete(MasterController controller)
    {
        controller.LoadLevel(-1, -1, MasterController.PageEnum.LevelSelect, null);
    }
}
