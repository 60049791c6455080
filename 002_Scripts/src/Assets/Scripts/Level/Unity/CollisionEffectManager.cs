/*
 * Reuses a fixed pool of effect objects in turn. While the manager is enabled, each
 * AddCollisionEffect takes the next effect, moves it to the point and restarts its Animation or
 * ParticleSystem. With a pool of n effects, an effect is moved away again after n more collisions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Level.Unity
{
    // the hidden collision effects made up front; while enabled, each collision shows the next one at its point
    public class CollisionEffectManager
    {
        private readonly List<GameObject> m_CollisionEffects;
        private int m_NextEffect;
        private bool m_Enabled;

        /// <summary>
        /// The list is kept, not copied, and it must not be empty once a collision is added while
        /// enabled, because indexing an empty list throws.
        /// </summary>
        public CollisionEffectManager(List<GameObject> collisionEffects)
        {
            m_CollisionEffects = collisionEffects;
        }

        public void Enable()
        {
            m_Enabled = true;
        }

        /// <summary>
        /// Hides every effect, even ones still playing. The next index is kept, so the rotation
        /// resumes where it stopped.
        /// </summary>
        public void Disable()
        {
            m_Enabled = false;
            foreach (GameObject effect in m_CollisionEffects)
            {
                effect.SetActive(false);
            }
        }

        public void AddCollisionEffect(Vector3 worldPosition)
        {
            if (!m_Enabled)
            {
                return;
            }

            GameObject effect = m_CollisionEffects[m_NextEffect];
            // With a pool of 3, the effects used are 0, 1, 2, then 0 again.
            m_NextEffect = (m_NextEffect + 1) % m_CollisionEffects.Count;

            effect.transform.position = worldPosition;
            effect.transform.rotation = worldPosition.GameOrientation(0f);
            effect.SetActive(true);

            var animation = effect.GetComponent<Animation>();
            if (animation != null)
            {
                animation.Play();
            }

            var particles = effect.GetComponent<ParticleSystem>();
            if (particles != null)
            {
                particles.Play();
            }
        }
    }
}
