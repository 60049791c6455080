/// <summary>
/// Single-click button that repeats the instructions on a tutorial level and reloads the level on
/// any other level.
/// </summary>
public class ReplayLevel : MyButton
{
    public ReplayLevel()
        : base(true)
    {}

    protected override void OnClickConcrete(MasterController controller)
    {
        if (controller.LevelEngine.IsTutorialLevel)
        {
            controller.RepeatInstructions();
        }
        else
        {
            controller.ReloadLevel();
        }
    }
}
