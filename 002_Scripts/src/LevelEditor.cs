/*
 * When the scene starts, builds level data from the open scene, serialises it and writes the bytes
 * to a .bytes file named after the loaded scene at a fixed absolute path, then creates the master
 * controller.
 */
using System.IO;
using Assets.Scripts;
using Assets.Scripts.Engine;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Types;
using Assets.Scripts.Level.Unity;
using UnityEngine;

public class LevelEditor : MonoBehaviour
{
    public void Start()
    {
        var levelData = LevelDataCreator.CreateFromUnityScene();
        byte[] data = levelData.Serialise();
        string path = "Q:\\FencedIn\\Assets\\Resources\\LevelData\\" + Application.loadedLevelName + ".bytes";
        // FileMode.Create replaces any existing file for this level.
        using (var stream = new FileStream(path, FileMode.Create))
        {
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(data);
            }
        }

        new GameObject("MasterController", typeof(MasterController));
    }
}
