/*
 * Keeps pre-instantiated, hidden post models of one FencePostTypeEnum under a holder object named
 * after the pool, so posts can be handed out and returned without instantiating each time. NewPost
 * takes the last entry, first allocating another batch of the extend size if the pool is empty;
 * DeletePost resets a post and puts it back. Each post is stamped with the pool's type, which
 * FenceModelCreator.RemovePost uses to route it home.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Level.Unity
{
    public class FencePostPool
    {
        private readonly int m_PoolExtendSize;
        private readonly List<PreAllocatedFencePost> m_Pool = new List<PreAllocatedFencePost>();
        private readonly GameObject m_Template;
        private readonly Transform m_Holder;
        private readonly LevelEngine.FencePostTypeEnum m_Type;
        private readonly string m_PoolName;

        public FencePostPool(int poolExtendSize, GameObject template, int startingPoolSize, string poolName, LevelEngine.FencePostTypeEnum type)
        {
            m_PoolName = poolName;
            m_Type = type;
            m_PoolExtendSize = poolExtendSize;
            m_Template = template;
            m_Holder = new GameObject(poolName).transform;
            for (int i = 0; i < startingPoolSize; i++)
            {
                Allocate();
            }
        }

        /// <summary>
        /// New instances start hidden and parented to the holder.
        /// </summary>
        private void Allocate()
        {
            GameObject instance = (GameObject)UnityEngine.Object.Instantiate(m_Template);
            PreAllocatedFencePost newModel = new PreAllocatedFencePost(instance.transform, m_Type);
            newModel.DisableRendering(false);
            m_Pool.Add(newModel);
            newModel.Transform.parent = m_Holder;
        }

        public PreAllocatedFencePost NewPost()
        {
            if (m_Pool.Count == 0)
            {
                for (int i = 0; i < m_PoolExtendSize; i++)
                {
                    Allocate();
                }
            }

            // Taking from the end avoids shifting the list; the returned post is shown, but
            // placing it is left to the caller.
            PreAllocatedFencePost retValue = m_Pool[m_Pool.Count - 1];
            m_Pool.RemoveAt(m_Pool.Count - 1);
            retValue.EnableRendering(false);
            return retValue;
        }

        public void DeletePost(PreAllocatedFencePost model)
        {
            // Reparenting to the holder moves the post out of whatever line root it was under.
            model.ReturnToPool();
            model.Transform.parent = m_Holder;
            m_Pool.Add(model);
        }
    }
}
