/*
 * Wraps a footprint instance through its root transform and its child named "Footprint". Init
 * places and orients the root, showing the footprint at speeds at or below
 * MovingObject.SPEED_FOR_SMOKE and hiding it above. Destroy destroys the whole root object, child
 * included.
 */
using UnityEngine;

namespace Assets.Scripts.Level.Unity
{
    public class FootPrint
    {
        private readonly PreAllocatedGameObject m_Footprint;
        private bool m_RenderingFootprint = true;
        private readonly Transform m_Root;

        public FootPrint(Transform transform)
        {
            m_Root = transform;
            m_Footprint = new PreAllocatedGameObject(transform.FindChild("Footprint"));
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(m_Root.gameObject);
        }

        public void Init(float velocityScalar, Vector3 position, Quaternion rotation)
        {
            m_RenderingFootprint = velocityScalar <= MovingObject.SPEED_FOR_SMOKE;

            if (m_RenderingFootprint)
            {
                m_Footprint.EnableRendering();
            }
            else
            {
                m_Footprint.DisableRendering();
            }

            m_Root.position = position;
            m_Root.rotation = rotation;
        }

        public void Update(float distanceSinceLastUpdate, float alphaChangeForFootprint, float alphaChangeForSmoke)
        {
        }

        public void Pause()
        {
        }

        public void Play()
        {
        }
    }
}
