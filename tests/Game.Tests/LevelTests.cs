using Assets.Scripts.Level;
using Assets.Scripts.Level.Game;
using Assets.Scripts.Level.Types;
using Xunit;

namespace Game.Tests
{
    // the level's rules: what a goal asks for
    public class LevelTests
    {
        [Fact]
        public void GoalTargetIsMetByAtLeastItsCountOfItsOwnKind()
        {
            var target = new Target(MovingObjectTypeEnum.Sheep, 2);
            var counter = new MovingObjectCounter();
            counter.AddToCount(MovingObjectTypeEnum.Sheep, 1, 0);
            counter.AddToCount(MovingObjectTypeEnum.Cow, 3, 0);
            Assert.False(target.TargetMet(counter));

            // more than asked still meets it: the potential count of a goal includes overlapping fields
            counter.AddToCount(MovingObjectTypeEnum.Sheep, 2, 1);
            Assert.True(target.TargetMet(counter));
        }
    }
}
