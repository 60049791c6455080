/*
 * Holds circle state for a two-phase step. Update predicts NewPosition from the committed Velocity
 * and resets NewVelocity. The collision solvers read Position, Velocity and NewPosition, and may
 * overwrite NewPosition and NewVelocity. CommitUpdate then copies both back. Calling Update, then
 * the solvers, then CommitUpdate keeps every solver working from the last committed state.
 */
using Box2DX.Common;

namespace Assets.Scripts.SimpleCollision
{
    public class MovingCircle
    {
        private Vec2 m_Position;
        private Vec2 m_Velocity;

        private Vec2 m_NewPosition;
        private Vec2 m_NewVelocity;

        private readonly float m_Radius;
        private readonly float m_Density;
        private readonly float m_Restitution;

        private bool m_IsStatic;

        public MovingCircle(Vec2 position, Vec2 velocity, float radius, float density, float restitution)
        {
            m_Position = position;
            m_NewPosition = position;
            m_Velocity = velocity;
            m_NewVelocity = velocity;
            m_Radius = radius;
            m_Density = density;
            m_Restitution = restitution;
        }

        /// <summary>
        /// Example: position (1,1), velocity (2,0) and 0.5 seconds give NewPosition (2,1).
        /// </summary>
        public void Update(float seconds)
        {
            m_NewPosition = m_Position + m_Velocity * seconds;
            m_NewVelocity = m_Velocity;
        }

        public void CommitUpdate()
        {
            m_Position = m_NewPosition;
            m_Velocity = m_NewVelocity;
        }

        public Vec2 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public Vec2 Velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vec2 NewPosition
        {
            get { return m_NewPosition; }
            set { m_NewPosition = value; }
        }

        public Vec2 NewVelocity
        {
            get { return m_NewVelocity; }
            set { m_NewVelocity = value; }
        }

        public float Radius
        {
            get { return m_Radius; }
        }

        public float Density
        {
            get { return m_Density; }
        }

        public float Restitution
        {
            get { return m_Restitution; }
        }

        /// <summary>
        /// Circles start non-static. CircleCircleSolvers.Collide leaves a static circle's velocity
        /// unchanged and rejects pairs where both circles are static.
        /// </summary>
        public void SetStatic(bool b)
        {
            m_IsStatic = b;
        }

        public bool IsStatic
        {
            get { return m_IsStatic; }
        }
    }
}
