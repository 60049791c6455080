/*
 * Holds per-level settings: grass and light names, three star target times, level names per
 * language key, and the camera pose. The binary form is the grass string, three Int32 times, an
 * Int32 count of name pairs, the name pairs, the light string, and then a flag that is true when
 * the camera uses the defaults. Position and rotation follow only when that flag is false.
 */
namespace Assets.Scripts.Level.Data
{
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    public class GameData
    {
        /// <summary>
        /// Both the reader's default branch and Serialise's comparison use these values, so
        /// changing them changes how existing files with the default flag set are loaded.
        /// </summary>
        private readonly Vector3 DEFAULT_CAMERA_POSITION = new Vector3(0.0f, 137.5f, 0.0f); // position
        private readonly Vector3 DEFAULT_CAMERA_ROTATION = new Vector3(90, 0, 0); // rotation
        
        private readonly string m_GrassName;
        private readonly int[] m_TargetStarTimes;
        private readonly string m_LevelLightName;
        private readonly Vector3 m_CameraPosition;
        private readonly Vector3 m_CameraRotation;
        private readonly Dictionary<string, string> m_LocalisedLevelNames;
        
        public GameData(string grassName, int[] targetStarTimes, Dictionary<string, string> localisedLevelNames, string levelLightName, Vector3 cameraPosition, Vector3 cameraRotation)
        {
            m_GrassName = grassName;
            m_TargetStarTimes = targetStarTimes;
            m_LocalisedLevelNames = localisedLevelNames;
            m_LevelLightName = levelLightName;
            m_CameraPosition = cameraPosition;
            m_CameraRotation = cameraRotation;
        }

        public GameData(BinaryReader br)
        {
            m_GrassName = br.ReadString();
            // Exactly three times are read and written, so an array passed to the first
            // constructor needs at least three entries.
            m_TargetStarTimes = new int[3];
            m_TargetStarTimes[0] = br.ReadInt32();
            m_TargetStarTimes[1] = br.ReadInt32();
            m_TargetStarTimes[2] = br.ReadInt32();
            // Unlike the byte counts in the other level data, this count is an Int32.
            var localisationCount = br.ReadInt32();
            m_LocalisedLevelNames = new Dictionary<string, string>();
            for (var i = 0; i < localisationCount; i++)
            {
                var key = br.ReadString();
                var value = br.ReadString();
                m_LocalisedLevelNames.Add(key, value);
            }

            m_LevelLightName = br.ReadString();

            if (br.ReadBoolean()) // if 'use Defaults' is true, we get defaults
            {
                m_CameraPosition = DEFAULT_CAMERA_POSITION;
                m_CameraRotation = DEFAULT_CAMERA_ROTATION;
            }
            else // read custom camera params
            {
                // ReadVector3 must consume exactly what Vector3 Serialise writes, position before
                // rotation.
                m_CameraPosition = br.ReadVector3();
                m_CameraRotation = br.ReadVector3();
            }
        }

        public string GrassName
        {
            get { return m_GrassName; }
        }
        public int[] TargetStarTimes
        {
            get { return m_TargetStarTimes; }
        }

        public Dictionary<string, string> LocalisedLevelNames
        {
            get { return m_LocalisedLevelNames; }
        }

        public string LevelLightName
        {
            get { return m_LevelLightName; }
        }

        public Vector3 CameraPosition
        {
            get { return m_CameraPosition; }
        }

        public Vector3 CameraRotation
        {
            get { return m_CameraRotation; }
        }

        public void Serialise(BinaryWriter bw)
        {
            bw.Write(m_GrassName);
            bw.Write(m_TargetStarTimes[0]);
            bw.Write(m_TargetStarTimes[1]);
            bw.Write(m_TargetStarTimes[2]);
            bw.Write(m_LocalisedLevelNames.Count);
            foreach (var localisedLevelName in m_LocalisedLevelNames)
            {
                bw.Write(localisedLevelName.Key);
                bw.Write(localisedLevelName.Value);
            }

            bw.Write(m_LevelLightName);

            // Unity's Vector3 != compares approximately, so a pose within a tiny tolerance of the
            // defaults is saved as just the flag; e.g. position (0, 137.5, 0) with rotation (90,
            // 0, 0) writes only true.
            if (CameraPosition != DEFAULT_CAMERA_POSITION || CameraRotation != DEFAULT_CAMERA_ROTATION)
            {
                bw.Write(false);
                CameraPosition.Serialise(bw);
                CameraRotation.Serialise(bw);
            }
            else  // camera defaults == true, write only
            {
                bw.Write(true);
            }
        }
    }
}
