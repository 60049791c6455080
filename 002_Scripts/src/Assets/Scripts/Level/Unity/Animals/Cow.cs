/*
 * Tunes the shared Animal behaviour for the cow, the biggest of Chicken, Cow, Pig and Sheep. It
 * has the largest radius (4.5) and the highest density (1.5), and the fastest walk (8) and run
 * (18).
 */
using Box2DX.Common;

namespace Assets.Scripts.Level.Unity.Animals
{
    public class Cow : Animal
    {
        public Cow(PreAllocatedGameObject model, Vec2 position, Vec2 velocity)
            : base(model, MovingObjectTypeEnum.Cow, position, velocity)
        {
        }

        #region Animation Type Parameters (frequencies, speeds, radii etc)
        public override float NormalWalkSpeed { get { return 8f; } }
        public override float NormalRunSpeed { get { return 18f; } }
        public override float DistanceBetweenSmoke { get { return 3f; } }
        /// <summary>
        /// Footprints every 6 units, twice the smoke spacing; with Animal's fade of 0.02 per unit,
        /// a footprint has faded by 0.12 when the next is laid.
        /// </summary>
        public override float DistanceBetweenFootprints { get { return 6f; } }
        #endregion Animation Type Parameters (frequencies, speeds, radii etc)

        #region PhysicsType Parameters (mass, radius, grippiness etc)
        // Radius and Density are read by the MovingObject constructor, before this one runs: keep them constants
        protected override float Height { get { return 5f; } }
        protected override float Radius { get { return 4.5f; } }
        protected override float Density { get { return 1.5f; } }
        /// <summary>
        /// Given as a square: 14f * 14f = 196, which stands for a speed of 14.
        /// </summary>
        protected override float RunningSpeedSquared { get { return 14f * 14f; } }
        #endregion PhysicsType Parameters (mass, radius, grippiness etc)
    }
}
