using System.IO;
using Assets.Scripts.Level.Game;

namespace Assets.Scripts.Level.Types
{
    // the animals a goal area or a container asks for: a kind and how many
    public class Target
    {
        private readonly MovingObjectTypeEnum m_AnimalType;
        private readonly int m_AnimalCount;

        public Target(MovingObjectTypeEnum animalType, int animalCount)
        {
            m_AnimalType = animalType;
            m_AnimalCount = animalCount;
        }

        public Target(BinaryReader br)
        {
            m_AnimalType = (MovingObjectTypeEnum)br.ReadByte();
            m_AnimalCount = br.ReadInt32();
        }

        public MovingObjectTypeEnum AnimalType
        {
            get { return m_AnimalType; }
        }

        public int AnimalCount
        {
            get { return m_AnimalCount; }
        }

        // at least the count asked for; more of the kind still meets it
        public bool TargetMet(MovingObjectCounter counter)
        {
            return counter.GetCount(m_AnimalType) >= m_AnimalCount;
        }

        public void Serialise(BinaryWriter bw)
        {
            bw.Write((byte)m_AnimalType);
            bw.Write(m_AnimalCount);
        }
    }
}
