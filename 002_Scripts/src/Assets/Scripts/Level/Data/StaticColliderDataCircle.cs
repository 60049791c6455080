/*
 * Holds a static circular collider's radius, restitution and prefab placement, serialised as two
 * floats followed by the prefab data.
 */
using Assets.Scripts.Level.Types;
using Box2DX.Common;
using System.IO;

namespace Assets.Scripts.Level.Data
{
	public class StaticColliderDataCircle
	{
		public StaticColliderDataCircle(
			float radius, float restitution, string prefabName, Vec2 position, float yRot)
		{
			m_Radius = radius;
			m_Restitution = restitution;

			m_PrefabData = new PrefabData(prefabName, position, yRot);
		}

		/// <summary>
		/// Fields must be read in Serialise's order, radius before restitution; both are four-byte
		/// floats, so swapping them would load wrong values without any error.
		/// </summary>
		public StaticColliderDataCircle(BinaryReader br)
		{
			m_Radius = br.ReadSingle();
			m_Restitution = br.ReadSingle();

			m_PrefabData = new PrefabData(br);
		}

		public float Restitution
		{
			get { return m_Restitution; }
		}

		public float Radius
		{
			get { return m_Radius; }
		}
		public PrefabData PrefabData
		{
			get { return m_PrefabData; }
		}

		private readonly float m_Radius;
		private readonly float m_Restitution;
		private readonly PrefabData m_PrefabData;

		public void Serialise(BinaryWriter bw)
		{
			//Radius
			//Restitution
			bw.Write(m_Radius);
			bw.Write(m_Restitution);

			//Centre
			//Rotation
			m_PrefabData.Serialise(bw);
		}
	}
}
