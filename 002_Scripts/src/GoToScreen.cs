/// <summary>
/// Single-click button that loads the page chosen in TargetPage.
/// </summary>
public class GoToScreen : MyButton
{
    public MasterController.PageEnum TargetPage;

    public GoToScreen()
        : base(true)
    {}

    protected override void OnClickConcrete(MasterController controller)
    {
        controller.LoadPage(TargetPage);
    }
}
