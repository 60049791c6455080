/*
 * Groups CollisionLine edges and answers whether a MovingCircle touches them or has its centre
 * inside. Edge tests go to EdgeCircleSolvers.IsColliding and side tests go to
 * MyCollision.OutsideLine.
 */
using Assets.Scripts.Level.Game;
using Box2DX.Common;

namespace Assets.Scripts.SimpleCollision
{
    public class CollisionPolygon
    {
        private readonly CollisionLine[] m_CollisionLines;

        public CollisionPolygon(CollisionLine[] collisionLines)
        {
            m_CollisionLines = collisionLines;
        }

        /// <summary>
        /// Any edge overlapping the circle at NewPosition returns true at once. Otherwise the
        /// result is true only if OutsideLine reported no line with the old Position outside.
        /// </summary>
        public bool AreTouching(MovingCircle circle)
        {
            bool outisdePolygon = false;
            foreach (CollisionLine line in m_CollisionLines)
            {
                if (EdgeCircleSolvers.IsColliding(line, circle))
                {
                    return true;
                }
                else if (MyCollision.OutsideLine(circle.Position, line.Start, line.End))
                {
                    outisdePolygon = true;
                }
            }

            return !outisdePolygon;
        }

        /// <summary>
        /// Passes End before Start to OutsideLine, the reverse order from AreTouching.
        /// </summary>
        public bool IsCentreInside(MovingCircle circle)
        {
            foreach (CollisionLine line in m_CollisionLines)
            {
                if (MyCollision.OutsideLine(circle.Position, line.End, line.Start))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
