/*
 * Button that opens the leaderboards for the controller's current level name, then clears its
 * clicked flag so it can be pressed again even though it is single-click.
 */
using Assets.Scripts;

public class GoToLeaderboards : MyButton
{
    public GoToLeaderboards() : base(true) {}

    protected override void OnClickConcrete(MasterController controller)
    {
        var levelName = controller.GetLevelName();
        GameCenterManager.GoToLeaderboards(levelName);
        ResetClick();
    }
}
