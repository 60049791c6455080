/*
 * Tunes the shared Animal behaviour for the chicken: it walks at 6, runs at 14 and has radius 2
 * and density 0.5. That makes it the smallest and lightest of Chicken, Cow, Pig and Sheep.
 */
using Box2DX.Common;

namespace Assets.Scripts.Level.Unity.Animals
{
    public class Chicken : Animal
    {
        public Chicken(PreAllocatedGameObject model, Vec2 position, Vec2 velocity)
            : base(model, MovingObjectTypeEnum.Chicken, position, velocity)
        {
        }

        #region Animation Type Parameters (frequencies, speeds, radii etc)
        public override float NormalWalkSpeed { get { return 6f; } }
        public override float NormalRunSpeed { get { return 14f; } }
        /// <summary>
        /// With Animal's fade rates of 0.05 for smoke and 0.02 for footprints per unit moved, a
        /// footprint has faded by 0.06 when the next one is laid 3 units on.
        /// </summary>
        public override float DistanceBetweenSmoke { get { return 2f; } }
        public override float DistanceBetweenFootprints { get { return 3f; } }
        #endregion Animation Type Parameters (frequencies, speeds, radii etc)

        #region PhysicsType Parameters (mass, radius, grippiness etc)
        // Radius and Density are read by the MovingObject constructor, before this one runs: keep them constants
        protected override float Height { get { return 2f; } }
        protected override float Radius { get { return 2f; } }
        protected override float Density { get { return 0.5f; } }
        /// <summary>
        /// Given as a square: 10f * 10f = 100, which stands for a speed of 10.
        /// </summary>
        protected override float RunningSpeedSquared { get { return 10f * 10f; } }
        #endregion PhysicsType Parameters (mass, radius, grippiness etc)
    }
}
