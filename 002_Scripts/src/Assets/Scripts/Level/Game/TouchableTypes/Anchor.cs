/*
 * Marks one end of a touchable: a circle at a position, a square collision polygon facing a
 * partner point, and the fenced area the circle's centre currently lies in. Reanchor and Clear
 * keep that area and the area's anchor list in step. A linked anchor lets one end report the other
 * end's area through LinkedArea.
 */
using Assets.Scripts.SimpleCollision;
using Box2DX.Common;

namespace Assets.Scripts.Level.Game.TouchableTypes
{
    public class Anchor
    {
        private FencedArea m_Area;
        private Anchor m_LinkedAnchor;
        private readonly MovingCircle m_Circle;
        private readonly CollisionPolygon m_CollisionPolygon;

        /// <summary>
        /// The square has side 2 × radius and is turned so two of its sides face the partner.
        /// Example: position (0,0), partner (10,0) and radius 1 give relative (1,0) and
        /// perpendicular (0,-1), so the corners are (1,1), (1,-1), (-1,1), (-1,-1). The lines join
        /// them counter-clockwise: (1,1), (-1,1), (-1,-1), (1,-1).
        /// </summary>
        public Anchor(Vec2 position, float radius, Vec2 partner)
        {
            m_Area = null;
            m_Circle = new MovingCircle(position, new Vec2(0, 0), radius, 1.0f, 1.0f);
            m_LinkedAnchor = null;

            Vec2 relative = partner - position;
            relative.Normalize();
            relative *= radius;

            Vec2 relativePerp = new Vec2(relative.Y, -relative.X);

            Vec2 relativeOne = position + relative - relativePerp;
            Vec2 relativeTwo = position + relative + relativePerp;
            Vec2 relativeThree = position - relative - relativePerp;
            Vec2 relativeFour = position - relative + relativePerp;

            CollisionLine[] lines = new CollisionLine[4];
            lines[0] = CollisionLine.Create(relativeOne, relativeThree);
            lines[1] = CollisionLine.Create(relativeThree, relativeFour);
            lines[2] = CollisionLine.Create(relativeFour, relativeTwo);
            lines[3] = CollisionLine.Create(relativeTwo, relativeOne);
            m_CollisionPolygon = new CollisionPolygon(lines);
        }

        public void Destroy()
        {
            m_Area = null;
            m_LinkedAnchor = null;
        }

        public CollisionPolygon CollisionPolygon { get { return m_CollisionPolygon; } }
        public MovingCircle Circle { get { return m_Circle; } }
        public FencedArea Area { get { return m_Area; } }
        /// <summary>
        /// Null unless a linked anchor exists and sits in a different area from this one.
        /// </summary>
        public FencedArea LinkedArea
        {
            get
            {
                if (m_LinkedAnchor != null && m_LinkedAnchor.Area != m_Area)
                    return m_LinkedAnchor.Area;
                return null;
            }
        }

        public void Clear()
        {
            if (m_Area != null)
            {
                m_Area.RemoveAnchor(this);
                m_Area = null;
            }
        }

        /// <summary>
        /// Removes this anchor from its old area, then looks up the area holding the circle's
        /// centre. A complete area, or one whose fence the circle touches, leaves the anchor with
        /// no area and unregistered.
        /// </summary>
        public void Reanchor(LevelEngine levelEngine)
        {
            if (m_Area != null)
            {
                m_Area.RemoveAnchor(this);
            }
            m_Area = levelEngine.FindAreaPointIsInside(m_Circle.Position);
            if (m_Area != null)
            {
                if (m_Area.IsComplete || m_Area.IsTouchingFence(m_Circle))
                {
                    m_Area = null;
                    return;
                }
                m_Area.AddAnchor(this);
            }
        }

        /// <summary>
        /// Sets the area only, without adding to or removing from any area's anchor list.
        /// </summary>
        public void AreaChanged(FencedArea fencedArea)
        {
            m_Area = fencedArea;
        }

        public void SetLinkedAnchor(Anchor anchor)
        {
            m_LinkedAnchor = anchor;
        }
    }
}
