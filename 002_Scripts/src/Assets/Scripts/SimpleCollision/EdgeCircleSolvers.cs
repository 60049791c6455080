/*
 * Circle-versus-segment tests done in each CollisionLine's local space, where the segment spans x
 * from 0 to LineLength on y = 0. IsColliding is a plain overlap test at NewPosition. Collide is a
 * one-sided swept response: on a hit it restores NewPosition to Position and writes a reflected
 * NewVelocity. The list overload runs Collide against every line in turn.
 */
using System.Collections.Generic;
using Box2DX.Common;

namespace Assets.Scripts.SimpleCollision
{
    public static class EdgeCircleSolvers
    {
        public static bool IsColliding(CollisionLine line, MovingCircle circle)
        {
            Vec2 posLocal = line.GetLocal(circle.NewPosition);

            // Farther than one radius from the line's infinite extension, so there is no contact.
            if (posLocal.Y > circle.Radius)
                return false;

            if (posLocal.Y < -circle.Radius)
                return false;

            // A centre beside the segment span and within one radius is touching. Otherwise only
            // the end points are left, and each is tested as a point inside the circle.
            if (posLocal.X >= 0 && posLocal.X <= line.LineLength)
                return true;

            float radiusSqd = circle.Radius * circle.Radius;

            if (posLocal.LengthSquared() < radiusSqd)
                return true;

            if (new Vec2(posLocal.X - line.LineLength, posLocal.Y).LengthSquared() < radiusSqd)
                return true;

            return false;
        }

        public static bool Collide(CollisionLine line, MovingCircle circle)
        {
            //Define circle positions in terms of line
            Vec2 dir = line.GetLocalDirection(circle.Velocity);
            Vec2 posLocal = line.GetLocal(circle.NewPosition);
            Vec2 posLocalOrig = line.GetLocal(circle.Position);

            //Early outs to save processing time.
            if (posLocalOrig.Y < 0)
                return false;
            // Together with the check above, this limits handling to circles that started on the
            // positive local Y side (left of start-to-end) and are not moving away. A line
            // therefore blocks from one side only; e.g. for (0,0)-(4,0), a circle above it bounces
            // while one below passes through.
            if (dir.Y > 0.0f)
                return false;           
            if (posLocal.Y > circle.Radius)
                return false;
            if (posLocal.Y < -circle.Radius)
                return false;

            float radiusSqd = circle.Radius * circle.Radius;
            bool leftChecked = false;
            bool rightChecked = false;

            //Check to see it circle passed the left edge of the line
            if (posLocalOrig.X < 0)
            {
                // The old centre was before the start point, so the start point acts as a corner,
                // and the bounce normal runs from that corner to the old centre.
                if (posLocal.LengthSquared() < radiusSqd)
                {
                    Vec2 normal = posLocalOrig;
                    normal.Normalize();

                    circle.NewPosition = circle.Position;
                    circle.NewVelocity = line.GetGlobalDirection(CollisionCommon.ReflectVectorAlongNormal(normal, dir, circle.Restitution));
                    return true;
                }

                leftChecked = true;
            }

            //Check to see it circle passed the right edge of the line
            if (posLocalOrig.X > line.LineLength)
            {
                Vec2 rightSide = new Vec2(line.LineLength, 0);

                //Check right hand side to see if it collides
                Vec2 collisionPosition = posLocal - rightSide;
                Vec2 lineOrigin = posLocalOrig - rightSide;

                if (collisionPosition.LengthSquared() < radiusSqd)
                {
                    Vec2 normal = lineOrigin;
                    normal.Normalize();

                    circle.NewPosition = circle.Position;
                    circle.NewVelocity = line.GetGlobalDirection(CollisionCommon.ReflectVectorAlongNormal(normal, dir, circle.Restitution));
                    return true;
                }

                rightChecked = true;
            }

            //Check to see if the centre of the circle or the collision area lie within the line
            if ((posLocal.X >= 0 && posLocal.X <= line.LineLength) ||
                (posLocalOrig.X >= 0 && posLocalOrig.X <= line.LineLength))
            {
                // Flat hit: the along-line speed is kept and the perpendicular part is flipped and
                // scaled by restitution; e.g. local velocity (3,-4) with restitution 0.5 becomes
                // (3,2).
                circle.NewPosition = circle.Position;
                circle.NewVelocity = line.GetGlobalDirection(new Vec2(dir.X, -dir.Y * circle.Restitution));
                return true;
            }

            // Reached only when the old centre was beyond one end, because an old centre within
            // the span returns above. These tests check the far end point for a circle that jumped
            // past the whole segment.
            if (!leftChecked && posLocal.LengthSquared() < radiusSqd)
            {
                Vec2 normal = posLocalOrig;
                normal.Normalize();

                circle.NewPosition = circle.Position;
                circle.NewVelocity = line.GetGlobalDirection(CollisionCommon.ReflectVectorAlongNormal(normal, dir, circle.Restitution));
                return true;
            }

            if (!rightChecked)
            {
                Vec2 rightSide = new Vec2(line.LineLength, 0);

                //Check right hand side to see if it collides
                Vec2 collisionPosition = posLocal - rightSide;
                Vec2 lineOrigin = posLocalOrig - rightSide;

                if (collisionPosition.LengthSquared() < radiusSqd)
                {
                    Vec2 normal = lineOrigin;
                    normal.Normalize();

                    circle.NewPosition = circle.Position;
                    circle.NewVelocity = line.GetGlobalDirection(CollisionCommon.ReflectVectorAlongNormal(normal, dir, circle.Restitution));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every line is tried even after a hit. Each hit recomputes NewVelocity from the unchanged
        /// Velocity, so the last colliding line's response wins. Later lines also see NewPosition
        /// already reset to Position.
        /// </summary>
        public static bool Collide(List<CollisionLine> lines, MovingCircle circle)
        {
            bool hadCollisions = false;
            foreach (CollisionLine line in lines)
            {
                if (Collide(line, circle))
                {
                    hadCollisions = true;
                }
            }
            return hadCollisions;
        }
    }
}
