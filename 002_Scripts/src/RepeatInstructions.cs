/// <summary>
/// Single-click button that asks the controller to repeat the instructions.
/// </summary>
public class RepeatInstructions : MyButton
{
    public RepeatInstructions()
        : base(true)
    { }

    protected override void OnClickConcrete(MasterController controller)
    {
        controller.RepeatInstructions();
    }
}
