/*
 * Tallies moving objects per MovingObjectTypeEnum value in an array indexed by the enum's integer
 * value. A separate dazed total is kept, and GetTotalCount does not include it.
 */
namespace Assets.Scripts.Level.Game
{
    public class MovingObjectCounter
    {
        private readonly int[] m_Counts;
        private int m_DazedCount;

        public MovingObjectCounter()
        {
            m_Counts = new int[WorldData.MOVING_OBJECT_TYPE_COUNT];
            m_DazedCount = 0;

            for (int i = 0; i < m_Counts.Length; ++i)
            {
                m_Counts[i] = 0;
            }
        }

        /// <summary>
        /// The type's integer value must be below WorldData.MOVING_OBJECT_TYPE_COUNT; negative
        /// counts subtract.
        /// </summary>
        public void AddToCount(MovingObjectTypeEnum type, int count, int numDazed)
        {
            m_Counts[(int)type] += count;
            m_DazedCount += numDazed;
        }

        public int GetCount(MovingObjectTypeEnum type)
        {
            return m_Counts[(int)type];
        }

        public int GetTotalDazedCount()
        {
            return m_DazedCount;
        }

        public int GetTotalCount()
        {
            int totalCount = 0;
            foreach (int count in m_Counts)
            {
                totalCount += count;
            }
            return totalCount;
        }
    }
}
