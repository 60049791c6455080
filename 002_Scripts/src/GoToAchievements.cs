/*
 * Button that opens the achievements view through GameCenterManager, then clears its clicked flag
 * so the single-click guard lets it be pressed again.
 */
using Assets.Scripts;

public class GoToAchievements : MyButton
{
    public GoToAchievements()
        : base(true)
    {}

    protected override void OnClickConcrete(MasterController controller)
    {
        GameCenterManager.GoToAchievements();
        ResetClick();
    }
}
