/*
 * Vector helpers used by the circle solvers; both expect a unit-length normal.
 */
using Box2DX.Common;

namespace Assets.Scripts.SimpleCollision
{
    public static class CollisionCommon
    {
        /// <summary>
        /// Example: normal (0,1), velocity (2,-4) and restitution 0.5 give (2,2).
        /// </summary>
        public static Vec2 ReflectVectorAlongNormal(Vec2 normal, Vec2 velocity, float restitution)
        {
            Vec2 component = normal * Vec2.Dot(normal, velocity);

            return velocity - component - component * restitution;
        }

        public static Vec2 CalculateComponentAlongNormal(Vec2 normal, Vec2 velocity, out float dotProduct)
        {
            dotProduct = Vec2.Dot(normal, velocity);

            return normal * dotProduct;
        }
    }
}
