/*
 * Wraps a pooled fence-post model together with its shadow, strut and line children so they are
 * shown, hidden and destroyed as one. The constructor keeps the shared meshes of the post, strut
 * and line; NoStrut and HidePost clear those meshes, and ReturnToPool puts them back and hides
 * everything, so a stripped post can be reused. The rendering toggles can play a plant or remove
 * sound, but only when visibility actually changes.
 */
using Assets.Scripts;
using Assets.Scripts.Engine;
using UnityEngine;

namespace Assets.Scripts.Level.Unity
{
    public class PreAllocatedFencePost : PreAllocatedGameObject
    {
        public PreAllocatedGameObject Shadow { get; private set; }
        public PreAllocatedGameObject Line { get; private set; }
        public PreAllocatedGameObject Strut { get; private set; }
        private readonly Mesh m_PostMesh;
        private readonly Mesh m_StrutMesh;
        private readonly Mesh m_LineMesh;

        public void Destroy()
        {
            base.Destroy();
            Shadow.Destroy();
            Line.Destroy();
            Strut.Destroy();
        }

        /// <summary>
        /// Reports only the post's own renderer, not its children.
        /// </summary>
        public bool IsVisible { get { return Renderer.enabled; } }
        public LevelEngine.FencePostTypeEnum PostType { get; private set; }

        public PreAllocatedFencePost(
            Transform transform, LevelEngine.FencePostTypeEnum postType)
            : base(transform)
        {
            PostType = postType;
            Transform shadowTransform = transform.FindChild("shadow");
            Transform strutTransform = transform.FindChild("Strut");
            Transform lineTransform = transform.FindChild("line");
            Shadow = new PreAllocatedGameObject(shadowTransform);
            Strut = new PreAllocatedGameObject(strutTransform);
            Line = new PreAllocatedGameObject(lineTransform);

            // Original meshes are kept so ReturnToPool can restore them after NoStrut or HidePost
            // clears them.
            m_PostMesh = GameObject.GetComponent<MeshFilter>().sharedMesh;
            m_StrutMesh = Strut.GameObject.GetComponent<MeshFilter>().sharedMesh;
            m_LineMesh = Line.GameObject.GetComponent<MeshFilter>().sharedMesh;
        }

        /// <summary>
        /// Declared with new, so a call through a PreAllocatedGameObject reference runs the base
        /// version and leaves the children visible.
        /// </summary>
        public new void DisableRendering(bool playSound = false)
        {
            // The removal sound plays only if the post was visible before this call.
            if (playSound && Renderer.enabled)
            {
                SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxFencePostRemove, GameObject.transform.position);
            }

            base.DisableRendering();

            Shadow.Renderer.enabled = false;
            Strut.Renderer.enabled = false;
            Line.Renderer.enabled = false;
        }

        public new void EnableRendering(bool playSound = false)
        {
            // The plant sound plays only if the post was hidden before this call.
            if (playSound && (!Renderer.enabled))
            {
                SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxFencePostPlant, GameObject.transform.position);
            }

            base.EnableRendering();

            Shadow.Renderer.enabled = true;
            Strut.Renderer.enabled = true;
            Line.Renderer.enabled = true;
        }

        /// <summary>
        /// Clears the strut and line meshes rather than just hiding them; only ReturnToPool
        /// restores them.
        /// </summary>
        public void NoStrut()
        {
            Strut.GameObject.GetComponent<MeshFilter>().sharedMesh = null;
            Strut.DisableRendering();
            Line.GameObject.GetComponent<MeshFilter>().sharedMesh = null;
            Line.DisableRendering();
        }

        /// <summary>
        /// The line takes the strut's whole local scale, not just the new y value.
        /// </summary>
        public void SetStrutScale(float strutScale)
        {
            var tmp = Strut.Transform.localScale;
            tmp.y = strutScale;
            Strut.Transform.localScale = tmp;
            Line.Transform.localScale = tmp;
        }

        /// <summary>
        /// Hides only the post itself; the shadow, strut and line are left as they are.
        /// </summary>
        public void HidePost()
        {
            GameObject.GetComponent<MeshFilter>().sharedMesh = null;
            Renderer.enabled = false;
        }

        /// <summary>
        /// Restores all three meshes and hides the post and its children, ready for reuse.
        /// </summary>
        public void ReturnToPool()
        {
            GameObject.GetComponent<MeshFilter>().sharedMesh = m_PostMesh;
            Strut.GameObject.GetComponent<MeshFilter>().sharedMesh = m_StrutMesh;
            Line.GameObject.GetComponent<MeshFilter>().sharedMesh = m_LineMesh;
            DisableRendering();
        }
    }
}
