/*
 * Tunes the shared Animal behaviour for the sheep. It matches the pig in speeds, spacings, radius
 * and running speed, but it is taller (3.5 against 3) and less dense (1 against 1.2).
 */
using Box2DX.Common;

namespace Assets.Scripts.Level.Unity.Animals
{
    public class Sheep : Animal
    {
        public Sheep(PreAllocatedGameObject model, Vec2 position, Vec2 velocity)
            : base(model, MovingObjectTypeEnum.Sheep, position, velocity)
        {
        }

        #region Animation Type Parameters (frequencies, speeds, radii etc)
        public override float NormalWalkSpeed { get { return 7f; } }
        public override float NormalRunSpeed { get { return 16f; } }
        public override float DistanceBetweenSmoke { get { return 2.5f; } }
        public override float DistanceBetweenFootprints { get { return 5f; } }
        #endregion Animation Type Parameters (frequencies, speeds, radii etc)

        #region PhysicsType Parameters (mass, radius, grippiness etc)
        // Radius and Density are read by the MovingObject constructor, before this one runs: keep them constants
        protected override float Height { get { return 3.5f; } }
        protected override float Radius { get { return 3.5f; } }
        /// <summary>
        /// A density of 1 against the pig's 1.2 at the same radius of 3.5 gives the sheep less mass
        /// in the same space.
        /// </summary>
        protected override float Density { get { return 1f; } }
        /// <summary>
        /// Given as a square: 12f * 12f = 144, which stands for a speed of 12.
        /// </summary>
        protected override float RunningSpeedSquared { get { return 12f * 12f; } }
        #endregion PhysicsType Parameters (mass, radius, grippiness etc)
    }
}
