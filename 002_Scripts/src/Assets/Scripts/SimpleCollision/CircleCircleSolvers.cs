/*
 * Resolves a collision between two MovingCircle objects over one step. Overlap is judged at the
 * predicted NewPosition, while the normal and the velocity response use the committed Position and
 * Velocity. On a hit it writes NewVelocity for each non-static circle, resets both NewPosition
 * values to Position so the step's movement is cancelled, and returns the contact point. Otherwise
 * it returns false with a zero point.
 */
using Box2DX.Common;

namespace Assets.Scripts.SimpleCollision
{
    public static class CircleCircleSolvers
    {
        public static bool Collide(MovingCircle circle1, MovingCircle circle2, out Vec2 collision, bool useRestitution = false)
        {
            Vec2 pos2MinusPos1 = circle2.NewPosition - circle1.NewPosition;

            float minDistSquared = (circle1.Radius + circle2.Radius) * (circle1.Radius + circle2.Radius);

            if (pos2MinusPos1.LengthSquared() < minDistSquared)
            {
                Vec2 pos2MinusPos1Orig = circle2.Position - circle1.Position;
                float orgDistance = pos2MinusPos1Orig.Length();

                //Circles are in same position
                if (orgDistance == 0)
                {
                    collision = new Vec2(0.0f, 0.0f);
                    return false;
                }

                // Unit normal from circle1 towards circle2, taken from the old positions.
                Vec2 normal = pos2MinusPos1Orig * (1.0f / orgDistance);

                float circle1DiagonalV1;
                // v1 and v2 are the signed velocity components along that normal, so v1 - v2 is
                // the closing speed.
                Vec2 circle1DiagonalComponent = CollisionCommon.CalculateComponentAlongNormal(normal, circle1.Velocity, out circle1DiagonalV1);

                float circle2DiagonalV1;
                Vec2 circle2DiagonalComponent = CollisionCommon.CalculateComponentAlongNormal(normal, circle2.Velocity, out circle2DiagonalV1);

                //If circles are heading the wrong way round then its too late
                if (circle1DiagonalV1 <= 0)
                {
                    // Reached when circle1 is not moving towards circle2. The pair is rejected
                    // unless circle2 moves towards circle1 faster, that is v2 < v1.
                    if (circle2DiagonalV1 > 0 || circle2DiagonalV1 >= circle1DiagonalV1)
                    {
                        collision = new Vec2(0.0f, 0.0f);
                        return false;
                    }
                }

                //Circles should be heading towards each other
                if (circle1DiagonalV1 > 0 && circle2DiagonalV1 > circle1DiagonalV1)
                {
                    // Reached when circle1 moves towards circle2 but circle2 runs ahead faster;
                    // e.g. v1 = 1 and v2 = 3 are rejected, while v1 = 2 and v2 = -1 collide.
                    collision = new Vec2(0.0f, 0.0f);
                    return false;
                }

                // Restitution stays 1 (elastic) unless useRestitution is set. Only the static
                // branches below apply it.
                float restitution = 1.0f;
                if (useRestitution)
                    restitution = (circle1.Restitution + circle2.Restitution) / 2.0f;

                if (circle1.IsStatic)
                {
                    if (circle2.IsStatic)
                    {
                        collision = new Vec2(0, 0);
                        return false;
                    }

                    // Removes the normal component and adds it back reversed, scaled by
                    // restitution; with restitution 1, a component of -3 along the normal becomes
                    // +3.
                    circle2.NewVelocity -= (circle2DiagonalComponent + circle2DiagonalComponent * restitution);
                }
                else if (circle2.IsStatic)
                {
                    circle1.NewVelocity -= (circle1DiagonalComponent + circle1DiagonalComponent * restitution);
                }
                else
                {
                    // Densities act as masses in a one-dimensional elastic exchange along the
                    // normal, and tangential velocity is kept; with equal densities the two normal
                    // components simply swap.
                    float totalDensity = circle1.Density + circle2.Density;

                    circle1.NewVelocity = circle1.Velocity - circle1DiagonalComponent;
                    circle1.NewVelocity += circle1DiagonalComponent * ((circle1.Density - circle2.Density) / (totalDensity));
                    circle1.NewVelocity += circle2DiagonalComponent * ((circle2.Density * 2.0f) / (totalDensity));

                    circle2.NewVelocity = circle2.Velocity - circle2DiagonalComponent;
                    circle2.NewVelocity += circle2DiagonalComponent * ((circle2.Density - circle1.Density) / (totalDensity));
                    circle2.NewVelocity += circle1DiagonalComponent * ((circle1.Density * 2.0f) / (totalDensity));
                }

                //Collision point is the point on the circle.
                collision = circle1.Position + normal * circle1.Radius;

                circle1.NewPosition = circle1.Position;
                circle2.NewPosition = circle2.Position;
            }
            else
            {
                collision = new Vec2(0.0f, 0.0f);
                return false;
            }
            return true;
        }
    }
}
