/*
 * Abstract base for touchable objects. It owns the scene object and a start Anchor, and leaves
 * per-frame updates, activity checks, area changes, pausing and the touch response to subclasses.
 * OnTouch forwards to the protected OnTouchConcrete.
 */
using Assets.Scripts.Level.Unity;
using Box2DX.Common;
using UnityEngine;

namespace Assets.Scripts.Level.Game.TouchableTypes
{
    public abstract class Touchable
    {
        private readonly GameObject m_GameObject;
        private readonly Anchor m_Anchor;

        protected abstract bool OnTouchConcrete(LevelEngine levelEngine, out bool checkForWin, CollisionEffectManager effectManager);
        public abstract bool IsActive(LevelEngine levelEngine);
        public abstract void Update(LevelEngine levelEngine);
        public abstract void OnAreasChanged(LevelEngine levelEngine);
        public abstract void Init(LevelEngine levelEngine);
        public abstract void Pause();
        public abstract void UnPause();
        public abstract void Destroy();

        protected Touchable(GameObject gameObject, Vec2 start, float radius, Vec2 partnerPosition)
        {
            m_GameObject = gameObject;
            m_Anchor = new Anchor(start, radius, partnerPosition);
        }

        public GameObject GameObject { get { return m_GameObject; } }
        public Anchor Anchor { get { return m_Anchor; } }

        /// <summary>
        /// Compares squared distances, which avoids a square root. The touch radius is the anchor
        /// radius plus extraRadiiForTouch, raised to FenceDrawer.MIN_TOUCH_AREA when smaller.
        /// Example: radius 5 and extra 1 give 6 when that is above the minimum, and a point exactly
        /// 6 away counts.
        /// </summary>
        public bool IsTouching(Vec2 physicsPos, float extraRadiiForTouch)
        {
            Vec2 diff = m_Anchor.Circle.Position - physicsPos;
            float touchRadius = Mathf.Max(FenceDrawer.MIN_TOUCH_AREA, m_Anchor.Circle.Radius + extraRadiiForTouch);
            if (diff.LengthSquared() <= System.Math.Pow(touchRadius, 2))
            {
                return true;
            }

            return false;
        }

        public bool OnTouch(LevelEngine levelEngine, out bool checkForWin, CollisionEffectManager effectManager)
        {
            return OnTouchConcrete(levelEngine, out checkForWin, effectManager);
        }
    }
}
