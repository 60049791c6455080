/*
 * Describes one prefab placement: a resource name, a 2D position and a rotation. It can be read
 * from and written to a binary stream, and CreateInstance loads the named resource and places the
 * copy under a named holder object.
 */
using System.IO;
using Box2DX.Common;
using UnityEngine;

namespace Assets.Scripts.Level.Types
{
    public class PrefabData
    {
        private readonly string m_PrefabName;
        private readonly Vec2 m_Position;
        private readonly float m_Rotation;

        public PrefabData(string prefabName, Vec2 position, float yRot)
        {
            m_PrefabName = prefabName;
            m_Position = position;
            m_Rotation = yRot;
        }

        /// <summary>
        /// Reads fields in the order Serialise writes them (name, position, rotation), so the two
        /// methods must stay in step.
        /// </summary>
        public PrefabData(BinaryReader br)
        {
            m_PrefabName = br.ReadString();
            m_Position = new Vec2(br);
            m_Rotation = br.ReadSingle();
        }

        public void Serialise(BinaryWriter bw)
        {
            bw.Write(m_PrefabName);
            m_Position.Serialise(bw);
            bw.Write(m_Rotation);
        }

        public string PrefabName { get { return m_PrefabName; } }

        public Vec2 Position { get { return m_Position; } }

        public float Rotation { get { return m_Rotation; } }

        /// <summary>
        /// The resource path is parentName/prefabName, so the resource folder must share the
        /// holder's name. Without world conversion, the 2D X and Y map to world X and Z at height
        /// 0, and the rotation is in degrees about the Y axis.
        /// </summary>
        public GameObject CreateInstance(string parentName, bool convertToWorldSpace = true)
        {
            GameObject parentGameObject = parentName.GetOrCreateNode();
            GameObject newPrefab = MonoBehaviour.Instantiate(Resources.Load(parentName + "/" + m_PrefabName)) as GameObject;

            newPrefab.transform.parent = parentGameObject.transform;

            if(convertToWorldSpace)
            {
                newPrefab.transform.position = m_Position.ToWorld();
                newPrefab.transform.rotation = newPrefab.transform.position.GameOrientation(m_Rotation);
            }
            else
            {
                newPrefab.transform.position = new Vector3(m_Position.X, 0, m_Position.Y);
                newPrefab.transform.rotation = Quaternion.Euler(0, m_Rotation, 0);
            }

            return newPrefab;
        }
    }
}
