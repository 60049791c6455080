/*
 * The test builds a level as a scene of GameObjects, lets the LevelEditor component in that scene
 * write it to a bytes file, and checks those bytes two ways: against a LevelData built by hand,
 * and against the file read back and written again. It then loads the file as a playable level and
 * wins it with one drag. The constructor copies the host's resources into a temporary folder,
 * points Device.ResourcesPath at the copy and makes the copy the working folder, so both the
 * export and the later overwrite of the level's bytes touch only the copy. Dispose undoes these
 * steps. Holder, Instance, Child and Points build the object tree that the exporter reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Data.Touchables;
using Assets.Scripts.Level.Types;
using Assets.Scripts.Level.Unity.Touchables;
using Box2DX.Common;
using StandIn;
using UnityEngine;
using Xunit;
using static Game.Tests.TestHost;
using Page = MasterController.PageEnum;

namespace Game.Tests
{
    // a level authored in a scene, exported by LevelEditor, read back and played
    public class LevelExportTests : IDisposable
    {
        /// <summary>
        /// These pick the level slot: WorldData.GetLevelName turns them into the name the scene is
        /// registered under, the file the export writes, and the level LoadLevel plays.
        /// </summary>
        private const int World = 0, LevelNumber = 4;

        /// <summary>
        /// Each test instance gets its own folder, which Dispose removes with everything in it.
        /// </summary>
        private readonly string m_Folder = Directory.CreateTempSubdirectory("export-").FullName;
        /// <summary>
        /// This is read in the field initialiser, before the constructor changes the working
        /// folder, so Dispose can go back to it.
        /// </summary>
        private readonly string m_WorkingFolder = Directory.GetCurrentDirectory();
        private readonly string m_Prefs = TestHost.Fresh();

        // the level's input: a 60 x 40 field, its right half the goal for the two pigs, a haystack and a jump pad on the left
        private static readonly Vec2[] Fence = { new Vec2(-30, -20), new Vec2(30, -20), new Vec2(30, 20), new Vec2(-30, 20) };
        /// <summary>
        /// The goal runs from x = 10 to 30 over the field's full height; its centre (20, 0) is
        /// where BuildAuthoringScene places the goal prefab and the position the expected
        /// GoalAreaData carries.
        /// </summary>
        private static readonly Vec2[] Goal = { new Vec2(10, -20), new Vec2(30, -20), new Vec2(30, 20), new Vec2(10, 20) };

        /// <summary>
        /// Copies every file under the host's resources, subfolders included, so the level file
        /// written in the test replaces only the copy.
        /// </summary>
        public LevelExportTests()
        {
            string resources = TestHost.ResourcesFolder;
            foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
            {
                // GetRelativePath keeps the subfolder, so a file at LevelData/X.bytes under the
                // resources lands at Resources/LevelData/X.bytes under m_Folder.
                string copy = Path.Combine(m_Folder, "Resources", Path.GetRelativePath(resources, file));
                // File.Copy does not create folders; CreateDirectory does nothing when the folder
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Device.ResourcesPath = Path.Combine(m_Folder, "Resources");
            Directory.SetCurrentDirectory(m_Folder);
        }

        /// <summary>
        /// The working folder is restored before the delete, so the folder being removed is no
        /// longer the process's current one.
        /// </summary>
        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_WorkingFolder);
            Device.Reset();
            Directory.Delete(m_Folder, true);
            File.Delete(m_Prefs);
        }

        [Fact]
        public void AnAuthoredLevelIsExportedReadBackAndPlayedToAWin()
        {
            // Reset comes before RegisterScene, so the builder is the only scene at index 0 when
            // LoadScene runs it.
            string name = WorldData.GetLevelName(World, LevelNumber);
            Device.Reset();
            Device.RegisterScene(0, name, BuildAuthoringScene);
            Device.LoadScene(0);
            Device.Wait(4); // LevelEditor exports; its MasterController boots the game shell on the menu

            // the Windows path LevelEditor names is, on Linux, one file of that literal name in the working folder
            byte[] bytes = File.ReadAllBytes(Directory.GetFiles(".").Single(f => f.EndsWith(@"\Assets\Resources\LevelData\" + name + ".bytes")));
            LevelData read = LevelData.CreateLevelData(bytes);
            // Compares directions instead of Euler angles, because the angles read back need not
            // be written as (90, 0, 0). Euler(90, 0, 0) turns forward (0, 0, 1) into (0, -1, 0)
            // and up (0, 1, 0) into (0, 0, 1), which passes both tests within 0.0001.
            Quaternion turn = Quaternion.Euler(read.GameData.CameraRotation); // straight down, the field's +z at the top
            Assert.True((turn * new Vector3(0, 0, 1)).y < -0.9999f && (turn * new Vector3(0, 1, 0)).z > 0.9999f);
            var expected = new LevelData(
                new GameData("MenuGrass", new[] { 30, 20, 10 }, new Dictionary<string, string> { { "Eng", "Two Pigs" }, { "Ger", "Zwei Schweine" } },
                    "MenuLight", new Vector3(0, 140, 0), read.GameData.CameraRotation),
                new PrefabData("MenuScenery", new Vec2(0, 0), 0),
                new[] { new FencedAreaData(Fence, new Dictionary<int, bool> { { 3, true } }) },
                new[] { new GoalAreaData(Goal, new Target(MovingObjectTypeEnum.Pig, 2), "Goal", new Vec2(20, 0), 0) },
                new AnimalContainerData[0],
                new[] { new MovingObjectData(MovingObjectTypeEnum.Pig, new Vec2(20, 8), new Vec2(0, 3)),
                        new MovingObjectData(MovingObjectTypeEnum.Pig, new Vec2(20, -8), new Vec2(0, -3)) },
                new[] { new StaticColliderDataCircle(3, 0.5f, "Haystack", new Vec2(-15, -8), 0) },
                new StaticColliderDataLines[0],
                new[] { new JumpData(new Vec2(-20, 8), new Vec2(-5, 8), 4, new PrefabData("JumpPad", new Vec2(-20, 8), 0), "Jump") });
            // The first assertion checks the exporter's output against the hand-built level; the
            // second checks that reading and writing again loses nothing.
            Assert.Equal(expected.Serialise(), bytes);
            Assert.Equal(bytes, read.Serialise());
            Assert.Equal(Page.Start, MasterController.Instance.CurrentPage);

            // Overwrites the copy's level file so that LoadLevel plays the exported level.
            File.WriteAllBytes(Path.Combine(Device.ResourcesPath, "LevelData", name + ".bytes"), bytes);
            MasterController.Instance.LoadLevel(World, LevelNumber, Page.LevelStart);
            Do("wait 2", "tap 480 320", "wait 1");
            var level = MasterController.Instance.LevelEngine.Level;
            Assert.Equal(Page.Game, MasterController.Instance.CurrentPage);
            Assert.Equal(2, level.Areas.Single().MovingObjects.Count);
            // Unity names an instantiated object after its prefab with "(Clone)" appended, so
            // these names show that the prefabs named in the bytes were built.
            Assert.Equal("Haystack(Clone)", GameObject.Find("StaticColliders").transform.GetChild(0).name);
            Assert.Equal("JumpPad(Clone)", GameObject.Find("Touchables").transform.GetChild(0).name);

            // The drag runs along x = 10, the goal's inner edge, from y = -30 to 30, past the
            // fence at y = -20 and 20, over 0.5 seconds.
            Do("drag " + Px(new Vec2(10, -30)) + " " + Px(new Vec2(10, 30)) + " 0.5", "wait 3");
            Assert.Equal(Page.GameWon, MasterController.Instance.CurrentPage);
            Assert.Empty(Device.Exceptions);
        }

        // the authoring scene: the camera, the level's properties, and under their holders the fence and instances of the
        // level-play prefabs carrying their authoring properties and their points
        private static void BuildAuthoringScene()
        {
            // Height 140 and a 90-degree turn about x give the camera position (0, 140, 0) and the
            // straight-down view that the assertions expect.
            var camera = new GameObject("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 140, 0);
            camera.transform.rotation = Quaternion.Euler(90, 0, 0);

            // These values appear in the expected GameData: the grass and light prefab names, the
            // star times, and the Eng and Ger names.
            var level = new GameObject("Level").AddComponent<LevelProperties>();
            level.Grass = (GameObject)Resources.Load("Grass/MenuGrass");
            level.Light = (GameObject)Resources.Load("Lights/MenuLight");
            level.LevelName = "Two Pigs";
            level.LevelNameGer = "Zwei Schweine";
            level.TargetStarTimes = new[] { 30, 20, 10 };
            Instance("Scenery", "Scenery/MenuScenery", new Vec2(0, 0));

            // Posts are added in the order of Fence, so the exported polygon keeps that order;
            // line index 3 in UncuttableLines comes out as the entry {3, true}.
            var fence = Child(Holder("Fences"), "Fence", new Vec2(0, 0));
            fence.gameObject.AddComponent<FenceProperties>().UncuttableLines.Add(3);
            foreach (Vec2 point in Fence)
                Child(fence, "Post", point);

            // The goal prefab gets its target (2 pigs) from the added GoalAreaProperties and its
            // outline from the Points children.
            var goal = Instance("GoalAreas", "GoalAreas/Goal", new Vec2(20, 0)).AddComponent<GoalAreaProperties>();
            goal.Animal = MovingObjectTypeEnum.Pig;
            goal.Count = 2;
            Points(goal.transform, Goal);

            // Side 1 gives a pig at (20, 8) with y velocity 3, and side -1 gives one at (20, -8)
            // with -3. The pig prefab already carries MovingObjectProperties, so it is fetched
            // with GetComponent rather than added.
            foreach (int side in new[] { 1, -1 })
                Instance("Animals", "Animals/Pig", new Vec2(20, 8 * side)).GetComponent<MovingObjectProperties>().VelocityY = 3 * side;

            var haystack = Instance("StaticColliders", "StaticColliders/Haystack", new Vec2(-15, -8)).AddComponent<StaticColliderCircleProperties>();
            haystack.Radius = 3;
            haystack.Restitution = 0.5f;

            // The two points, (-20, 8) and (-5, 8), and radius 4 become the JumpData's ends and
            // radius.
            var jump = Instance("Touchables", "Touchables/JumpPad", new Vec2(-20, 8));
            jump.AddComponent<JumpProperties>().Radius = 4;
            Points(jump.transform, new Vec2(-20, 8), new Vec2(-5, 8));

            new GameObject("LevelEditor").AddComponent<LevelEditor>();
        }

        /// <summary>
        /// Reuses an existing object of that name, so every Instance call with the same holder
        /// parents under one object.
        /// </summary>
        private static Transform Holder(string name)
        {
            GameObject holder = GameObject.Find(name) ?? new GameObject(name);
            return holder.transform;
        }

        private static GameObject Instance(string holder, string prefab, Vec2 at)
        {
            // Resources.Load returns an Object, so Instantiate's result is cast to GameObject.
            var instance = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab));
            instance.transform.parent = Holder(holder);
            instance.transform.position = at.ToWorld2D();
            return instance;
        }

        private static Transform Child(Transform parent, string name, Vec2 at)
        {
            var child = new GameObject(name).transform;
            child.parent = parent;
            child.position = at.ToWorld2D();
            return child;
        }

        /// <summary>
        /// Adds one "Points" child with a "Point" child for each position, in the order given,
        /// which is the polygon order the exporter reads.
        /// </summary>
        private static void Points(Transform parent, params Vec2[] points)
        {
            Transform holder = Child(parent, "Points", new Vec2(0, 0));
            foreach (Vec2 point in points)
                Child(holder, "Point", point);
        }
    }
}
