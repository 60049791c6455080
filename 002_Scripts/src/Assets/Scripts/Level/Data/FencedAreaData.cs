/*
 * Holds a fenced area's outline points and the indices of lines that cannot be cut, with a binary
 * form that one constructor reads and Serialise writes in the same order.
 */
namespace Assets.Scripts.Level.Data
{
    using System.Collections.Generic;
    using System.IO;
    using Box2DX.Common;

    public class FencedAreaData
    {
        private readonly Vec2[] m_Points;
        /// <summary>
        /// Used as a set: only the keys matter, and reading sets every value to true.
        /// </summary>
        private readonly Dictionary<int, bool> m_UncuttableLines;

        public FencedAreaData(Vec2[] points, Dictionary<int, bool> uncuttableLines)
        {
            m_Points = points;
            m_UncuttableLines = uncuttableLines;
        }

        public FencedAreaData(BinaryReader br)
        {
            var count = br.ReadByte();
            m_Points = new Vec2[count];
            for (var index = 0; index < count; index++)
            {
                m_Points[index] = new Vec2(br);
            }

            m_UncuttableLines = new Dictionary<int, bool>();
            var uncuttableLineCount = br.ReadByte();
            for (var index = 0; index < uncuttableLineCount; index++)
            {
                var key = br.ReadByte();
                // Add throws on a repeated index, so the data must list each line only once.
                m_UncuttableLines.Add(key, true);
            }
        }

        public Vec2[] Points
        {
            get { return m_Points; }
        }

        public Dictionary<int, bool> UncuttableLines
        {
            get { return m_UncuttableLines; }
        }

        public void Serialise(BinaryWriter bw)
        {
            bw.Write((byte)m_Points.Length);

            foreach (var vec2 in m_Points)
            {
                vec2.Serialise(bw);
            }

            bw.Write((byte)m_UncuttableLines.Count);

            foreach (var uncuttableLine in m_UncuttableLines)
            {
                // Only keys are written, each as one byte, so indices must be 0 to 255 and values
                // are not kept.
                bw.Write((byte)uncuttableLine.Key);
            }
        }
    }
}
