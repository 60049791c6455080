/*
 * Holds a goal area's polygon points, its target and the prefab name, position and rotation, and
 * round-trips them through a binary stream. The BinaryReader constructor reads exactly the layout
 * Serialise writes: a one-byte point count, each point, the target, then the prefab data. Any
 * change to one side must be mirrored in the other.
 */
using Assets.Scripts.Level.Types;
using Box2DX.Common;
using System.IO;

namespace Assets.Scripts.Level.Data
{
	public class GoalAreaData
	{
		public GoalAreaData(Vec2[] points, Target target, string prefabName, Vec2 position, float rotation)
		{
			m_Points = points;
			m_Target = target;

			m_PrefabData = new PrefabData(prefabName, position, rotation);
		}

		public GoalAreaData(BinaryReader br)
		{
			//Read Points
			var numPoints = br.ReadByte();
			m_Points = new Vec2[numPoints];
			for (var i = 0; i < numPoints; i++)
				m_Points[i] = new Vec2(br);

			//Read Target
			m_Target = new Target(br);

			//Read PrefabData
			m_PrefabData = new PrefabData(br);
		}

		public Vec2[] Points
		{
			get { return m_Points; }
		}

		/// <summary>
		/// Name, position and rotation are read through the shared PrefabData rather than stored
		/// separately.
		/// </summary>
		public string PrefabName
		{
			get { return m_PrefabData.PrefabName; }
		}
		public Vec2 Position
		{
			get { return m_PrefabData.Position; }
		}
		public float Rotation
		{
			get { return m_PrefabData.Rotation; }
		}

		public Target Target
		{
			get { return m_Target; }
		}

		public PrefabData PrefabData
		{
			get { return m_PrefabData; }
		}

		private readonly Vec2[] m_Points;
		private readonly Target m_Target;
		private readonly PrefabData m_PrefabData;

		public void Serialise(BinaryWriter bw)
		{
			//Points
			bw.Write((byte)m_Points.Length);
			foreach (var point in m_Points)
				point.Serialise(bw);

			//Target
			m_Target.Serialise(bw);

			//PrefabName
			//Position
			//Rotation
			m_PrefabData.Serialise(bw);
		}
	}
}
