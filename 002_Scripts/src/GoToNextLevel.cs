/// <summary>
/// Single-click button that asks the controller to load the next level.
/// </summary>
public class GoToNextLevel : MyButton
{
    public GoToNextLevel()
        :
        base(true)
    {}

    protected override void OnClickConcrete(MasterController controller)
    {
        controller.LoadNextLevel();
    }
}
