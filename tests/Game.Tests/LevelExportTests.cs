using System.IO;
using System.Linq;
using Assets.Scripts.Engine;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Unity.Touchables;
using Box2DX.Common;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelExportTests
    {
        // an authoring scene laid out flat, read into the LevelData the game plays
        [Fact]
        public void AuthoringSceneBecomesTheLevelData()
        {
            Device.PlayerPrefsPath = Path.GetTempFileName();
            Device.Reset();
            new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
            var level = new GameObject("Level").AddComponent<LevelProperties>();
            level.Grass = new GameObject("Grass01");
            level.Light = new GameObject("Light01");
            level.LevelName = "Meadow";
            level.TargetStarTimes = new[] { 90, 60, 30 };
            Child("Scenery", "Farm (2)", 0, 0);

            var fence = Child("Fences", "Fence", 0, 0);
            fence.AddComponent<FenceProperties>().UncuttableLines.Add(1);
            Points(fence.transform, new Vec2(-10, -10), new Vec2(10, -10), new Vec2(10, 10), new Vec2(-10, 10));

            var goal = Child("GoalAreas", "GoalSquare(Clone)", 5, 5);
            var target = goal.AddComponent<GoalAreaProperties>();
            target.Animal = MovingObjectTypeEnum.Pig;
            target.Count = 1;
            Points(Child(goal.transform, "Points"), new Vec2(3, 3), new Vec2(7, 3), new Vec2(7, 7), new Vec2(3, 7));

            var pig = Child("Animals", "Pig", -5, 2).AddComponent<MovingObjectProperties>();
            pig.MovingObjectType = MovingObjectTypeEnum.Pig;
            pig.VelocityX = 3;

            var haystack = Child("StaticColliders", "Haystack", 0, -5).AddComponent<StaticColliderCircleProperties>();
            haystack.Radius = 2;

            var jump = Child("Touchables", "JumpPad", 0, 0);
            jump.AddComponent<JumpProperties>().Radius = 4;
            Points(Child(jump.transform, "Points"), new Vec2(-2, 0), new Vec2(2, 0));

            LevelData data = LevelDataCreator.CreateFromUnityScene();

            Assert.Equal("Grass01", data.GameData.GrassName);
            Assert.Equal(new[] { "Eng" }, data.GameData.LocalisedLevelNames.Keys);
            Assert.Equal("Farm", data.Scenery.PrefabName);
            Assert.Equal(new Vec2(10, -10), data.FenceAreas.Single().Points[1]);
            Assert.True(data.FenceAreas.Single().UncuttableLines.ContainsKey(1));
            Assert.Equal("GoalSquare", data.GoalAreas.Single().PrefabName);
            Assert.Equal(new Vec2(5, 5), data.GoalAreas.Single().Position);
            Assert.Equal(MovingObjectTypeEnum.Pig, data.GoalAreas.Single().Target.AnimalType);
            Assert.Equal(new Vec2(3, 0), data.MovingObjects.Single().Velocity);
            Assert.Equal(2f, data.CircleStaticColliders.Single().Radius);
            Assert.Empty(data.AnimalContainers);
            Assert.Single(data.Touchables);
        }

        private static GameObject Child(string holderName, string name, float x, float z)
        {
            GameObject holder = GameObject.Find(holderName) ?? new GameObject(holderName);
            var child = new GameObject(name);
            child.transform.parent = holder.transform;
            child.transform.position = new Vector3(x, 0, z);
            return child;
        }

        private static Transform Child(Transform parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent;
            return child.transform;
        }

        private static void Points(Transform parent, params Vec2[] points)
        {
            foreach (Vec2 point in points)
            {
                Child(parent, "Point").position = new Vector3(point.X, 0, point.Y);
            }
        }
    }
}
