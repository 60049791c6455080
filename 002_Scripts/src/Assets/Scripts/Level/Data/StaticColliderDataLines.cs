/*
 * Holds a static collider made of points, with a restitution and prefab placement. It round-trips
 * them through a binary stream as a one-byte point count, the points, the prefab data and then the
 * restitution.
 */
using Assets.Scripts.Level.Types;
using Box2DX.Common;
using System.IO;

namespace Assets.Scripts.Level.Data
{
	public class StaticColliderDataLines
	{
		public StaticColliderDataLines(Vec2[] points, float restitution, string prefabName,
			Vec2 position, float yRot)
		{
			m_Restitution = restitution;
			m_Points = points;

			m_PrefabData = new PrefabData(prefabName, position, yRot);
		}

		/// <summary>
		/// Unlike the circle collider, restitution comes after the prefab data here, matching this
		/// class's Serialise, so the two layouts are not interchangeable.
		/// </summary>
		public StaticColliderDataLines(BinaryReader br)
		{
			//Read Points
			var numPoints = br.ReadByte();
			m_Points = new Vec2[numPoints];
			for (var i = 0; i < numPoints; i++)
				m_Points[i] = new Vec2(br);

			//Read PrefabData
			m_PrefabData = new PrefabData(br);

			//Read Restitution
			m_Restitution = br.ReadSingle();
		}

		public float Restitution
		{
			get { return m_Restitution; }
		}

		public Vec2[] Points
		{
			get { return m_Points; }
		}
		public PrefabData PrefabData
		{
			get { return m_PrefabData; }
		}

		private readonly Vec2[] m_Points;
		private readonly PrefabData m_PrefabData;
		private readonly float m_Restitution;

		public void Serialise(BinaryWriter bw)
		{
			//Points
			bw.Write((byte)m_Points.Length);
			foreach (var point in m_Points)
				point.Serialise(bw);

			//Serialise Prefab Data
			m_PrefabData.Serialise(bw);

			//Restitution
			bw.Write(m_Restitution);
		}
	}
}
