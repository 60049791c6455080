/*
 * Immutable pairing of an animation name with a 2D render offset, both set once in the constructor
 * and only read afterwards.
 */
using Box2DX.Common;

namespace Assets.Scripts.Level.Unity
{
    public class JumpData
    {
        private readonly string m_AnimationName;
        private readonly Vec2 m_RenderOffset;

        public JumpData(string animationName, Vec2 renderOffset)
        {
            m_AnimationName = animationName;
            m_RenderOffset = renderOffset;
        }

        public string AnimationName
        {
            get { return m_AnimationName; }
        }

        public Vec2 RenderOffset
        {
            get { return m_RenderOffset; }
        }
    }
}
