/*
 * Holds every part of one level and turns it to and from the binary level format. The public
 * constructor copies each sequence into an array, so deferred queries such as the Select chains
 * from LevelDataCreator run once, at construction. CreateLevelData wraps a byte array in a reader
 * for the private reading constructor, and Serialise writes the same parts. The stream carries
 * counts but no tags, so the read order and the write order must match field for field: a list
 * moved in one but not the other misreads every later byte.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Level.Types;

namespace Assets.Scripts.Level.Data
{
    // a whole level as stored in Resources/LevelData/<name>.bytes: the game data, the scenery, then
    // Int32-counted lists of fences, goal areas, containers, animals, circle and line colliders, touchables
    public class LevelData
    {
        private readonly GameData m_GameData;
        private readonly PrefabData m_Scenery;
        private readonly FencedAreaData[] m_FenceAreas;
        private readonly GoalAreaData[] m_GoalAreas;
        private readonly AnimalContainerData[] m_AnimalContainers;
        private readonly MovingObjectData[] m_MovingObjects;
        private readonly StaticColliderDataCircle[] m_CircleStaticColliders;
        private readonly StaticColliderDataLines[] m_LinesStaticColliders;
        private readonly TouchableData[] m_Touchables;

        public LevelData(
            GameData gameData, PrefabData scenery, IEnumerable<FencedAreaData> fenceAreas, IEnumerable<GoalAreaData> goalAreas,
            IEnumerable<AnimalContainerData> animalContainers, IEnumerable<MovingObjectData> movingObjects,
            IEnumerable<StaticColliderDataCircle> circleStaticColliders, IEnumerable<StaticColliderDataLines> linesStaticColliders,
            IEnumerable<TouchableData> touchables)
        {
            m_GameData = gameData;
            m_Scenery = scenery;
            // ToArray enumerates the input now and fixes the Length that WriteList puts ahead of
            // the items; a null sequence throws here.
            m_FenceAreas = fenceAreas.ToArray();
            m_GoalAreas = goalAreas.ToArray();
            m_AnimalContainers = animalContainers.ToArray();
            m_MovingObjects = movingObjects.ToArray();
            m_CircleStaticColliders = circleStaticColliders.ToArray();
            m_LinesStaticColliders = linesStaticColliders.ToArray();
            m_Touchables = touchables.ToArray();
        }

        private LevelData(BinaryReader br)
        {
            // The game data and the scenery come first and have no count, exactly one of each,
            // matching the first two writes in Serialise.
            m_GameData = new GameData(br);
            m_Scenery = new PrefabData(br);
            m_FenceAreas = ReadList(br, () => new FencedAreaData(br));
            m_GoalAreas = ReadList(br, () => new GoalAreaData(br));
            m_AnimalContainers = ReadList(br, () => new AnimalContainerData(br));
            m_MovingObjects = ReadList(br, () => new MovingObjectData(br));
            m_CircleStaticColliders = ReadList(br, () => new StaticColliderDataCircle(br));
            m_LinesStaticColliders = ReadList(br, () => new StaticColliderDataLines(br));
            // Touchables are kept as the base TouchableData (LevelDataCreator casts each JumpData
            // to it), so reading goes through its static Deserialise instead of a constructor.
            m_Touchables = ReadList(br, () => TouchableData.Deserialise(br));
        }

        /// <summary>
        /// The bytes must hold one whole level: a short array makes BinaryReader throw
        /// EndOfStreamException partway through, and any bytes after the last touchable are left
        /// unread.
        /// </summary>
        public static LevelData CreateLevelData(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                using (var br = new BinaryReader(stream))
                {
                    return new LevelData(br);
                }
            }
        }

        public byte[] Serialise()
        {
            using (var stream = new MemoryStream())
            {
                using (var bw = new BinaryWriter(stream))
                {
                    m_GameData.Serialise(bw);
                    m_Scenery.Serialise(bw);
                    WriteList(bw, m_FenceAreas, item => item.Serialise(bw));
                    WriteList(bw, m_GoalAreas, item => item.Serialise(bw));
                    WriteList(bw, m_AnimalContainers, item => item.Serialise(bw));
                    WriteList(bw, m_MovingObjects, item => item.Serialise(bw));
                    WriteList(bw, m_CircleStaticColliders, item => item.Serialise(bw));
                    WriteList(bw, m_LinesStaticColliders, item => item.Serialise(bw));
                    WriteList(bw, m_Touchables, item => item.Serialise(bw));
                }
                // ToArray runs after the using block has disposed the writer, which flushes it and
                // closes the stream; MemoryStream.ToArray still returns the contents of a closed
                // stream.
                return stream.ToArray();
            }
        }

        private static T[] ReadList<T>(BinaryReader br, System.Func<T> read)
        {
            // The count is a little-endian Int32 ahead of the items, so the bytes 02 00 00 00 give
            // two calls to read. A count of zero gives an empty array without calling read, and a
            // negative count throws when the array is made.
            var items = new T[br.ReadInt32()];
            for (var i = 0; i < items.Length; i++)
            {
                items[i] = read();
            }
            return items;
        }

        private static void WriteList<T>(BinaryWriter bw, T[] items, System.Action<T> write)
        {
            // Uses the int overload, which writes four bytes, to match ReadInt32 in ReadList.
            bw.Write(items.Length);
            foreach (var item in items)
            {
                write(item);
            }
        }

        public GameData GameData
        {
            get { return m_GameData; }
        }

        public PrefabData Scenery
        {
            get { return m_Scenery; }
        }

        public IEnumerable<FencedAreaData> FenceAreas
        {
            get { return m_FenceAreas; }
        }

        /// <summary>
        /// These two hand out the stored arrays themselves, so callers can index them, and those
        /// same elements are what Serialise writes.
        /// </summary>
        public GoalAreaData[] GoalAreas
        {
            get { return m_GoalAreas; }
        }

        public AnimalContainerData[] AnimalContainers
        {
            get { return m_AnimalContainers; }
        }

        public IEnumerable<MovingObjectData> MovingObjects
        {
            get { return m_MovingObjects; }
        }

        public IEnumerable<StaticColliderDataCircle> CircleStaticColliders
        {
            get { return m_CircleStaticColliders; }
        }

        public IEnumerable<StaticColliderDataLines> LinesStaticColliders
        {
            get { return m_LinesStaticColliders; }
        }

        public IEnumerable<TouchableData> Touchables
        {
            get { return m_Touchables; }
        }
    }
}
