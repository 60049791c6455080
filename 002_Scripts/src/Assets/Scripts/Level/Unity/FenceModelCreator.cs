/*
 * Keeps one FencePostPool per fence post variant. As the IFenceModelCreator, it hands posts to
 * FenceLine by type, places and orients them in the world, and takes them back into the pool
 * matching each post's PostType. At construction it also builds one 150-unit cutting FenceLine
 * under its own root, with an exploding copy per post and a spare start post as the moving tip.
 * UpdateCuttingFence turns that root toward the current end and reveals just enough posts;
 * ExplodeCuttingFence and RemoveCutterAndHide end a cut. NewPosts plays a particle effect at each
 * given point, reusing systems between calls.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Level.Game;
using Box2DX.Common;
using UnityEngine;

namespace Assets.Scripts.Level.Unity
{
    public class FenceModelCreator : IFenceModelCreator
    {
        /// <summary>
        /// Each pool starts with its _SIZE count of posts and grows by the matching _EXTEND_SIZE
        /// count whenever it runs empty.
        /// </summary>
        private const int MIDDLE_POST_POOL_SIZE = 250;
        private const int MIDDLE_POST_POOL_EXTEND_SIZE = 50;
        private readonly GameObject m_MiddleFencePost;
        private readonly FencePostPool m_MiddlePostPool;

        private const int START_POST_POOL_SIZE = 50;
        private const int START_POST_POOL_EXTEND_SIZE = 10;
        private readonly GameObject m_StartFencePost;
        private readonly FencePostPool m_StartPostPool;
        private const int MIDDLE_POST_IN_GOAL_POOL_SIZE = 250;
        private const int MIDDLE_POST_IN_GOAL_POOL_EXTEND_SIZE = 50;

        private const int START_POST_IN_GOAL_POOL_SIZE = 50;
        private const int START_POST_IN_GOAL_POOL_EXTEND_SIZE = 10;

        private readonly GameObject m_MiddleFencePostInGoal;
        private readonly FencePostPool m_MiddlePostInGoalPool;

        private readonly GameObject m_StartFencePostInGoal;
        private readonly FencePostPool m_StartPostInGoalPool;

        private readonly GameObject m_StartFencePostInGoalStrutOutside;
        private readonly FencePostPool m_StartFencePostInGoalStrutOutsidePool;
        private const int START_POST_IN_GOAL_STRUT_OUTSITE_POOL_SIZE = 25;
        private const int START_POST_IN_GOAL_STRUT_OUTSITE_POOL_EXTEND_SIZE = 5;

        /// <summary>
        /// Built once and reused for every cut; between cuts its posts are hidden rather than
        /// returned to the pools.
        /// </summary>
        private FenceLine m_CuttingLine;
        /// <summary>
        /// A Start post taken straight from the pool, which ShowFenceLength moves onto the first
        /// hidden post of the cutting line.
        /// </summary>
        private PreAllocatedFencePost m_CuttingLineEndPost;
        private static GameObject m_CuttingFenceLineRoot;
        /// <summary>
        /// One exploding model per cutting line post, in the same order.
        /// </summary>
        private GameObject[] m_ExplodingCuttingFence;
        private readonly GameObject m_ExplodingCuttingFenceParent;
        private readonly GameObject m_FenceLineRoot;
        /// <summary>
        /// Cached transform of the cutting root; rotating it carries the whole cutting line with
        /// it.
        /// </summary>
        private readonly Transform m_CuttingFenceLineRootTransform;
        private readonly GameObject m_ExplodingFencePost;
        private readonly GameObject m_NewPostParticleSystemTemplate;
        /// <summary>
        /// Grows to the largest batch NewPosts has seen and is never shrunk.
        /// </summary>
        private readonly List<ParticleSystem> m_NewPostsParticleSystems = new List<ParticleSystem>();

        public FenceModelCreator()
        {
            m_ExplodingCuttingFenceParent = new GameObject("ExplodingFenceParent");
            m_CuttingFenceLineRoot = new GameObject();
            m_CuttingFenceLineRoot.transform.name = "CuttingFenceRoot";
            // The root sits at -WORLD_RADIUS on Y, so rotating it swings the cutting line's posts
            // around that point.
            m_CuttingFenceLineRoot.transform.position = new Vector3(0, -LevelEngine.WORLD_RADIUS, 0f);
            m_CuttingFenceLineRootTransform = m_CuttingFenceLineRoot.transform;

            m_FenceLineRoot = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("FenceLineRoot"), new Vector3(0, 0, 0), new Quaternion());
            m_FenceLineRoot.name = "FenceLines";

            m_StartFencePost = Resources.Load("StartPostAndStrut") as GameObject;
            m_MiddleFencePost = Resources.Load("MiddlePostAndStrut") as GameObject;

            m_StartFencePostInGoal = Resources.Load("StartPostAndStrutInGoal") as GameObject;
            m_MiddleFencePostInGoal = Resources.Load("MiddlePostAndStrutInGoal") as GameObject;

            m_StartFencePostInGoalStrutOutside = Resources.Load("StartPostInGoalAndStrutNotInGoal") as GameObject;
            m_ExplodingFencePost = Resources.Load("ExplodingMiddlePost") as GameObject;
            m_NewPostParticleSystemTemplate = Resources.Load("Effects/Fence_Cut_Particle") as GameObject;

            // The pools must exist before CreateCuttingFence runs, because building the cutting
            // line draws posts from them.
            m_MiddlePostPool = new FencePostPool(
                MIDDLE_POST_POOL_EXTEND_SIZE,
                m_MiddleFencePost,
                MIDDLE_POST_POOL_SIZE,
                "MiddlePostPool",
                LevelEngine.FencePostTypeEnum.Middle);

            m_StartPostPool = new FencePostPool(
                START_POST_POOL_EXTEND_SIZE,
                m_StartFencePost,
                START_POST_POOL_SIZE,
                "StartPostPool",
                LevelEngine.FencePostTypeEnum.Start);

            m_MiddlePostInGoalPool = new FencePostPool(
                MIDDLE_POST_IN_GOAL_POOL_EXTEND_SIZE,
                m_MiddleFencePostInGoal,
                MIDDLE_POST_IN_GOAL_POOL_SIZE,
                "MiddlePostInGoalPool",
                LevelEngine.FencePostTypeEnum.InGoalMiddle);

            m_StartPostInGoalPool = new FencePostPool(
                START_POST_IN_GOAL_POOL_EXTEND_SIZE,
                m_StartFencePostInGoal,
                START_POST_IN_GOAL_POOL_SIZE,
                "StartPostInGoalPool",
                LevelEngine.FencePostTypeEnum.InGoalStart);

            m_StartFencePostInGoalStrutOutsidePool = new FencePostPool(
                START_POST_IN_GOAL_STRUT_OUTSITE_POOL_EXTEND_SIZE,
                m_StartFencePostInGoalStrutOutside,
                START_POST_IN_GOAL_STRUT_OUTSITE_POOL_SIZE,
                "StartPointInsideGoalStrutOutside",
                LevelEngine.FencePostTypeEnum.InGoalStartStrutOutside);

            CreateCuttingFence();
        }

        public GameObject FenceLineRoot
        {
            get { return m_FenceLineRoot; }
        }

        private void CreateCuttingFence()
        {
            m_CuttingLineEndPost = m_StartPostPool.NewPost();
            // 150 units gives 38 posts about 3.947 apart (150 / 3.91 = 38.4, and 38 is the closer
            // fit than 39): one Start post followed by 37 Middle posts.
            m_CuttingLine = new FenceLine(new Vec2(0, 0), new Vec2(150, 0));
            m_CuttingLine.CreateModelsIfNotExist(this, m_CuttingFenceLineRootTransform, null);

            m_ExplodingCuttingFence = m_CuttingLine.CreateExplodingCopy(m_ExplodingFencePost, m_ExplodingCuttingFenceParent);
            // Everything is built hidden; UpdateCuttingFence reveals it.
            RemoveCutterAndHide();
        }

        /// <summary>
        /// Returns a post from the pool for postType, placed at the world position of postPosition
        /// and turned by yRotation degrees; an unknown type throws. The caller holds the post until
        /// it passes it to RemovePost.
        /// </summary>
        public PreAllocatedFencePost CreatePost(Vec2 postPosition, float yRotation, LevelEngine.FencePostTypeEnum postType)
        {
            PreAllocatedFencePost post;
            switch (postType)
            {
                case LevelEngine.FencePostTypeEnum.Start:
                    post = m_StartPostPool.NewPost();
                    break;
                case LevelEngine.FencePostTypeEnum.Middle:
                    post = m_MiddlePostPool.NewPost();
                    break;
                case LevelEngine.FencePostTypeEnum.InGoalStart:
                    post = m_StartPostInGoalPool.NewPost();
                    break;
                case LevelEngine.FencePostTypeEnum.InGoalMiddle:
                    post = m_MiddlePostInGoalPool.NewPost();
                    break;
                case LevelEngine.FencePostTypeEnum.InGoalStartStrutOutside:
                    post = m_StartFencePostInGoalStrutOutsidePool.NewPost();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("postType");
            }

            // The final orientation is the game orientation at the post's position turned by
            // yRotation - 90, followed by a fixed 270° turn about X.
            Quaternion rotation2 = Quaternion.Euler(270f, 0f, 0f);
            Vector3 position = postPosition.ToWorld();
            Quaternion rotation = UnityExtensions.GameOrientation(position, -90f + yRotation);
            post.Transform.position = position;
            post.Transform.rotation = rotation * rotation2;

            // The shadow's rotation is reset first, then turned about its Z axis by -yRotation -
            // 45 degrees.
            post.Shadow.Transform.rotation = new Quaternion();
            post.Shadow.Transform.Rotate(new Vector3(0, 0, 1f), -yRotation - 45);

            return post;
        }

        /// <summary>
        /// Each pool stamps its own type on the posts it creates, so PostType routes a post back to
        /// its own pool; an unknown type throws.
        /// </summary>
        public void RemovePost(PreAllocatedFencePost model)
        {
            switch (model.PostType)
            {
                case LevelEngine.FencePostTypeEnum.Start:
                    m_StartPostPool.DeletePost(model);
                    break;
                case LevelEngine.FencePostTypeEnum.Middle:
                    m_MiddlePostPool.DeletePost(model);
                    break;
                case LevelEngine.FencePostTypeEnum.InGoalStart:
                    m_StartPostInGoalPool.DeletePost(model);
                    break;
                case LevelEngine.FencePostTypeEnum.InGoalMiddle:
                    m_MiddlePostInGoalPool.DeletePost(model);
                    break;
                case LevelEngine.FencePostTypeEnum.InGoalStartStrutOutside:
                    m_StartFencePostInGoalStrutOutsidePool.DeletePost(model);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Systems beyond newPosts.Count are left as they are; each system used is moved to its
        /// point and oriented with GameOrientation before Play.
        /// </summary>
        public void NewPosts(List<Vec2> newPosts)
        {
            // ensure we have enough particle systems
            while (m_NewPostsParticleSystems.Count < newPosts.Count)
            {
                GameObject particleSystemObject = UnityEngine.Object.Instantiate(m_NewPostParticleSystemTemplate) as GameObject;
                m_NewPostsParticleSystems.Add(particleSystemObject.GetComponent<ParticleSystem>());
            }
            for (int i = 0; i < newPosts.Count; i++)
            {
                Vector3 position = newPosts[i].ToWorld();
                m_NewPostsParticleSystems[i].transform.position = position;
                m_NewPostsParticleSystems[i].transform.rotation = UnityExtensions.GameOrientation(position, 0f);
                m_NewPostsParticleSystems[i].Play();
            }
        }



        /// <summary>
        /// Hides the cutting posts and the tip without returning them to the pools.
        /// </summary>
        public void RemoveCutterAndHide()
        {
            m_CuttingLine.Hide();

            m_CuttingLineEndPost.DisableRendering(false);
        }

        /// <summary>
        /// Uses the visibility set by the last UpdateCuttingFence, so only the revealed part
        /// explodes.
        /// </summary>
        public void ExplodeCuttingFence()
        {
            m_CuttingLine.ExplodeVisibleFence(m_ExplodingCuttingFence, m_ExplodingCuttingFenceParent);
        }

        /// <summary>
        /// The end direction is taken in the frame of the start point's game orientation: the world
        /// difference is rotated by that orientation's inverse, and the angle is atan2(-z, x) in
        /// degrees. The fence length comes from the 2D distance, and the root takes the start's
        /// game orientation turned by that angle before posts are revealed with sound.
        /// </summary>
        public void UpdateCuttingFence(Vec2 start, Vec2 end, List<GoalArea> goalAreas)
        {
            Vec2 diff = end - start;

            Vector3 startPos = start.ToWorld();
            Vector3 endPos = end.ToWorld();

            Quaternion initialStartOrientation = UnityExtensions.GameOrientation(startPos, 0f);
            Vector3 diffPosition = endPos - startPos;
            diffPosition = Quaternion.Inverse(initialStartOrientation) * diffPosition;

            float angle = Mathf.Atan2(-diffPosition.z, diffPosition.x) * Mathf.Rad2Deg;
            float distanceOfFence = diff.Length();

            m_CuttingFenceLineRootTransform.rotation = UnityExtensions.GameOrientation(startPos, angle);
            m_CuttingLine.ShowFenceLength(distanceOfFence, true, m_CuttingLineEndPost);
        }

    }
}
