namespace Assets.Scripts.Box2D.Common
{
    // the index range (first to last) of a run of polygon vertices
    public struct IntegerPair
    {
        private readonly int m_First;
        private readonly int m_Last;

        public IntegerPair(int first, int last)
        {
            m_First = first;
            m_Last = last;
        }

        public int First
        {
            get { return m_First; }
        }

        public int Last
        {
            get { return m_Last; }
        }
    }
}
