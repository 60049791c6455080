/*
 * Looks up a fence line's child holders named 'Posts', 'PostsInsideGoal', 'Shadows' and 'Objects'
 * once at construction and exposes their MeshFilters or transform.
 */
using UnityEngine;

namespace Assets.Scripts.Level.Game
{
	public class FenceLineRoot
	{
		private readonly GameObject m_ShadowHolder;
		private readonly GameObject m_PostHolder;
		private readonly GameObject m_PostsInsideGoalHolder;
		private readonly Transform m_ObjectHolder;

		public FenceLineRoot(GameObject root)
		{
			// The first three children must exist, since .gameObject is read from each result;
			// 'Objects' is stored as a Transform without that access.
			m_PostHolder = root.transform.FindChild("Posts").gameObject;
			m_PostsInsideGoalHolder = root.transform.FindChild("PostsInsideGoal").gameObject;
			m_ShadowHolder = root.transform.FindChild("Shadows").gameObject;
			m_ObjectHolder = root.transform.FindChild("Objects");
		}

		private GameObject ShadowHolder
		{
			get { return m_ShadowHolder; }
		}

		public MeshFilter ShadowHolderMeshFilter
		{
			get
			{
				return ShadowHolder.GetComponent<MeshFilter>();
			}
		}

		private GameObject PostHolder
		{
			get { return m_PostHolder; }
		}

		public MeshFilter PostHolderMeshFilter
		{
			get
			{
				return PostHolder.GetComponent<MeshFilter>();
			}
		}

		public GameObject PostsInsideGoalHolder
		{
			get { return m_PostsInsideGoalHolder; }
		}

		public MeshFilter PostsInsideGoalHolderMeshFilter
		{
			get
			{
				return PostsInsideGoalHolder.GetComponent<MeshFilter>();
			}
		}

		public Transform ObjectHolder
		{
			get { return m_ObjectHolder; }
		}
		/// <summary>
		/// Clears only the shadow and post meshes; the posts-inside-goal mesh and the objects are
		/// left as they are.
		/// </summary>
		public void Dispose()
		{
			ShadowHolderMeshFilter.mesh = null;
			PostHolderMeshFilter.mesh = null;
		}
	}
}
