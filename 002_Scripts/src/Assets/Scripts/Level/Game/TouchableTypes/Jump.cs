/*
 * A touchable that sends an object from a start pad to a destination pad. Each Update finds the
 * nearest eligible moving object on the start pad and sets the icon animation. When the jump is
 * touched while active, OnTouchConcrete moves that object into the destination's fenced area if it
 * differs and starts its jump. Init and OnAreasChanged place both anchors in fenced areas again
 * and disable the jump when either end has none.
 */
using Box2DX.Common;
using UnityEngine;
using Assets.Scripts.Level.Unity;

namespace Assets.Scripts.Level.Game.TouchableTypes
{
    public class Jump : Touchable
    {
        /// <summary>
        /// Starts enabled. Disable clears it and only Init sets it again, since FencedAreaTest
        /// returns early while disabled.
        /// </summary>
        private bool m_Enabled = true;
        private readonly Anchor m_Destination;
        private readonly Vec2 m_NormalisedDirection;
        private readonly string m_AnimationName;

        private MovingObject m_LastTouch;
        private readonly Animation m_Animation;

        /// <summary>
        /// The start anchor from the base class has radius 5.0 and faces end; the destination
        /// anchor uses the given radius and faces start.
        /// </summary>
        public Jump(GameObject gameObject, Vec2 start, Vec2 end, float radius, string animationName)
            : base(gameObject, start, 5.0f, end)
        {
            m_Destination = new Anchor(end, radius, start);
            m_Animation = gameObject.transform.GetChild(0).animation;
            m_Animation.Play("Jump_Icon_Idle");

            m_LastTouch = null;

            m_NormalisedDirection = (m_Destination.Circle.Position - Anchor.Circle.Position).Normalize();
            m_AnimationName = animationName;
        }

        public override void Destroy()
        {
            Anchor.Destroy();
            m_Destination.Destroy();
        }

        /// <summary>
        /// Uses m_LastTouch and both anchors' areas without null checks, so it expects IsActive to
        /// be true. checkForWin is set only when the object changes area.
        /// </summary>
        protected override bool OnTouchConcrete(LevelEngine levelEngine, out bool checkForWin, CollisionEffectManager effectManager)
        {
            checkForWin = false;
            if (Anchor.Area != m_Destination.Area)
            {
                Anchor.Area.RemoveMoving(m_LastTouch);
                m_Destination.Area.AddMoving(m_LastTouch);
                checkForWin = true;
            }
            // The landing point keeps the object's offset from the pad. Example: start (0,0),
            // destination (10,0) and object at (1,0.5) give relativeStart (-1,-0.5) and
            // relativeEnd (11,0.5).
            Vec2 relativeStart = Anchor.Circle.Position - m_LastTouch.Position;
            Vec2 relativeEnd = m_Destination.Circle.Position - relativeStart;
            m_LastTouch.Jump(relativeEnd, m_NormalisedDirection, m_AnimationName, m_Destination.Circle.Position, effectManager);
            // PlayQueued returns the icon to idle after the press animation ends.
            m_Animation.Play("Jump_Icon_Pressed");
            m_Animation.PlayQueued("Jump_Icon_Idle");

            SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxJump);

            return true;
        }

        public override bool IsActive(LevelEngine levelEngine)
        {
            if (m_Enabled && m_LastTouch != null)
                return true;
            return false;
        }

        /// <summary>
        /// m_LastTouch is overwritten last, so the branches compare this frame's result with the
        /// previous frame's. Active plays when an object arrives. Idle plays when it leaves, except
        /// while Pressed is still running, because Pressed already has Idle queued after it.
        /// </summary>
        public override void Update(LevelEngine levelEngine)
        {
            if (!m_Enabled)
                return;
            MovingObject touch = levelEngine.CheckClosestMovingWhoseCentreIsInsideCircleNotJumpingOrDizzy(Anchor.Circle.Position, Anchor.CollisionPolygon);
            if (touch != null && m_LastTouch == null)
            {
                m_Animation.Play("Jump_Icon_Active");
            }
            else if (touch == null && m_LastTouch != null && !m_Animation["Jump_Icon_Pressed"].enabled)
            {
                m_Animation.Play("Jump_Icon_Idle");
            }
            m_LastTouch = touch;
        }

        public override void OnAreasChanged(LevelEngine levelEngine)
        {
            FencedAreaTest(levelEngine);
        }

        public override void Init(LevelEngine levelEngine)
        {
            Enable();
            FencedAreaTest(levelEngine);
        }
        private void Disable()
        {
            m_Enabled = false;
            m_Animation.Play("Jump_Icon_Disappear");
            ClearAreas();
            m_LastTouch = null;
            m_Destination.SetLinkedAnchor(null);
        }

        private void ClearAreas()
        {
            Anchor.Clear();
            m_Destination.Clear();
        }

        /// <summary>
        /// Links the destination to the start anchor, so the destination's LinkedArea gives the
        /// start's area when the two differ.
        /// </summary>
        private void Enable()
        {
            ClearAreas();
            m_LastTouch = null;
            m_Enabled = true;
            m_Animation.Play("Jump_Icon_Idle");
            m_Destination.SetLinkedAnchor(Anchor);
        }

        /// <summary>
        /// Clears both anchors first so Reanchor starts from no area, then disables the jump if
        /// either end lands outside a usable area.
        /// </summary>
        private void FencedAreaTest(LevelEngine levelEngine)
        {
            if (!m_Enabled)
                return;

            ClearAreas();

            Anchor.Reanchor(levelEngine);
            m_Destination.Reanchor(levelEngine);

            if(Anchor.Area == null || m_Destination.Area == null)
            {
                Disable();
            }
        }

        /// <summary>
        /// Freezes all four icon clips at their current frame; UnPause restores speed 1.
        /// </summary>
        public override void Pause()
        {
            m_Animation["Jump_Icon_Idle"].speed = 0.0f;
            m_Animation["Jump_Icon_Active"].speed = 0.0f;
            m_Animation["Jump_Icon_Pressed"].speed = 0.0f;
            m_Animation["Jump_Icon_Disappear"].speed = 0.0f;
        }

        public override void UnPause()
        {
            m_Animation["Jump_Icon_Idle"].speed = 1.0f;
            m_Animation["Jump_Icon_Active"].speed = 1.0f;
            m_Animation["Jump_Icon_Pressed"].speed = 1.0f;
            m_Animation["Jump_Icon_Disappear"].speed = 1.0f;
        }
    }
}
