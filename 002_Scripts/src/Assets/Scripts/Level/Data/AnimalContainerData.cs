/*
 * Holds one animal container's outline points, touch points, Target and prefab placement, either
 * built from values or read back from binary level data. Serialise writes the fields in the exact
 * order that the BinaryReader constructor reads them: point count byte, points, touch count byte,
 * touch points, Target, then PrefabData.
 */
namespace Assets.Scripts.Level.Data
{
    using System.IO;
    using Assets.Scripts.Level.Types;
    using Box2DX.Common;

    public class AnimalContainerData
    {
        private readonly Vec2[] m_Points;
        private readonly Vec2[] m_TouchPoints;
        private readonly Target m_Target;
        private readonly PrefabData m_PrefabData;

        /// <summary>
        /// The arrays are kept as given, not copied; position and yRot are wrapped in a PrefabData.
        /// </summary>
        public AnimalContainerData(Vec2[] points, Vec2[] touchPoints, Target target, string prefabName, Vec2 position, float yRot)
        {
            m_TouchPoints = touchPoints;
            m_Points = points;
            m_Target = target;
            m_PrefabData = new PrefabData(prefabName, position, yRot);
        }

        public AnimalContainerData(BinaryReader br)
        {
            // Counts are single bytes from 0 to 255; a zero count yields an empty array.
            var count = br.ReadByte();
            m_Points = new Vec2[count];
            for (var index = 0; index < count; index++)
            {
                m_Points[index] = new Vec2(br);
            }

            var touchCount = br.ReadByte();
            m_TouchPoints = new Vec2[touchCount];
            for (var i = 0; i < touchCount; i++)
            {
                m_TouchPoints[i] = new Vec2(br);
            }

            m_Target = new Target(br);
            m_PrefabData = new PrefabData(br);
        }

        public Target Target
        {
            get { return m_Target; }
        }

        public Vec2[] Points
        {
            get { return m_Points; }
        }

        public Vec2[] TouchPoints
        {
            get { return m_TouchPoints; }
        }

        /// <summary>
        /// PrefabName, Position and Rotation read through to the wrapped PrefabData.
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

        public PrefabData PrefabData
        {
            get { return m_PrefabData; }
        }

        public void Serialise(BinaryWriter bw)
        {
            // Casting to byte keeps only the low eight bits, so each array must hold at most 255
            // points to read back correctly.
            bw.Write((byte)m_Points.Length);

            foreach (var vec2 in m_Points)
            {
                vec2.Serialise(bw);
            }

            bw.Write((byte)m_TouchPoints.Length);

            foreach (var vec2 in m_TouchPoints)
            {
                vec2.Serialise(bw);
            }

            m_Target.Serialise(bw);
            m_PrefabData.Serialise(bw);
        }
    }
}
