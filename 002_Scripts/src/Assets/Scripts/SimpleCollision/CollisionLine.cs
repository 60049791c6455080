/*
 * Wraps a segment in a Box2DX transform whose origin is the start point and whose local X axis
 * runs along the segment. Solvers then work in line space, where x from 0 to LineLength spans the
 * segment and y is the signed distance from it.
 */
using Box2DX.Common;
using UnityEngine;

namespace Assets.Scripts.SimpleCollision
{
    public class CollisionLine
    {
        private readonly XForm m_XForm;
        private readonly float m_LineLength;

        private readonly Vec2 m_Start;
        private readonly Vec2 m_End;

        private CollisionLine(XForm xForm, float lineLength, Vec2 start, Vec2 end)
        {
            m_XForm = xForm;
            m_LineLength = lineLength;

            m_Start = start;
            m_End = end;
        }

        public XForm XForm
        {
            get { return m_XForm; }
        }

        public float LineLength
        {
            get { return m_LineLength; }
        }

        public Vec2 Start
        {
            get { return m_Start; }
        }

        public Vec2 End
        {
            get { return m_End; }
        }

        public static CollisionLine Create(Vec2 lineStart, Vec2 lineEnd)
        {
            Vec2 control = lineEnd - lineStart;
            // Atan2 with swapped arguments measures the angle from the Y axis, so PI/2 minus it is
            // the usual direction angle. For example, (0,0)-(0,2) gives rotation PI/2, so local X
            // points up and positive local Y lies to the left of the direction.
            float angle = Mathf.Atan2(control.X, control.Y);
            XForm lineXForm = new XForm(lineStart, new Mat22(Mathf.PI / 2 - angle));
            return new CollisionLine(lineXForm, control.Length(), lineStart, lineEnd);
        }

        public Vec2 GetLocal(Vec2 circlePos)
        {
            return Math.MulT(m_XForm, circlePos);
        }

        /// <summary>
        /// Rotates only, without translation, for velocities.
        /// </summary>
        public Vec2 GetLocalDirection(Vec2 direction)
        {
            return Math.MulT(m_XForm.R, direction);
        }

        public Vec2 GetGlobal(Vec2 localPos)
        {
            return Math.Mul(m_XForm, localPos);
        }

        public Vec2 GetGlobalDirection(Vec2 localDirection)
        {
            return Math.Mul(m_XForm.R, localDirection);
        }

        /// <summary>
        /// A cross product of zero or more puts the point left of or on every edge, so edges must
        /// run counter-clockwise for a point to count as inside. Only the first lineCount lines are
        /// tested.
        /// </summary>
        public static bool IsPointInConvexPolygon(Vec2 point, CollisionLine[] lines, int lineCount)
        {
            for (int i = 0; i < lineCount; ++i)
            {
                Vec2 start = lines[i].Start;
                Vec2 end = lines[i].End;

                float d = (end.X - start.X) * /*cross*/ (point.Y - start.Y) - (end.Y - start.Y) * /*cross*/ (point.X - start.X);

                if (d < 0)
                    return false;
            }
            return true;
        }
    }
}
