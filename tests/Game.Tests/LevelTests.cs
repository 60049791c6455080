/*
 * The level format and a goal's rule are tested directly, without booting the game. The first test
 * serialises a LevelData that holds one or more entries of every kind, reads it back, and compares
 * both the bytes and chosen fields; it also writes a GameData on its own through BinaryWriter and
 * BinaryReader. The second feeds a Target counts from a MovingObjectCounter before and after more
 * of its animal is added.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Data.Touchables;
using Assets.Scripts.Level.Game;
using Assets.Scripts.Level.Types;
using Box2DX.Common;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // the level's bytes and rules: what a goal asks for
    public class LevelTests
    {
        [Fact]
        public void LevelBytesReadBackAsTheSameLevel()
        {
            // One counter-clockwise 20 by 20 square, (-10, -10) to (10, 10), serves as every
            // polygon, including both outlines of the barn.
            var square = new[] { new Vec2(-10, -10), new Vec2(10, -10), new Vec2(10, 10), new Vec2(-10, 10) };
            // Builds one level with entries in every collection, with distinct numbers in each, so
            // that a field read into the wrong place would show up in the checks below.
            var level = new LevelData(
                new GameData("Grass01", new[] { 90, 60, 30 }, new Dictionary<string, string> { { "Eng", "Meadow" } }, "Light01",
                    new Vector3(0, 120, 10), new Vector3(80, 0, 0)),
                new PrefabData("Farm", new Vec2(1, 2), 45f),
                new[] { new FencedAreaData(square, new Dictionary<int, bool> { { 2, true } }) },
                new[] { new GoalAreaData(square, new Target(MovingObjectTypeEnum.Sheep, 2), "GoalSquare", new Vec2(3, 4), 90f) },
                new[] { new AnimalContainerData(square, square, new Target(MovingObjectTypeEnum.Pig, 1), "Barn", new Vec2(5, 6), 180f) },
                new[]
                {
                    new MovingObjectData(MovingObjectTypeEnum.Sheep, new Vec2(0, 0), new Vec2(3, 4)),
                    new MovingObjectData(MovingObjectTypeEnum.Chicken, new Vec2(2, 2), new Vec2(-1, 0))
                },
                new[] { new StaticColliderDataCircle(3f, 0.8f, "Haystack", new Vec2(-5, 5), 0f) },
                new[] { new StaticColliderDataLines(square, 1f, "Wall", new Vec2(7, 7), 270f) },
                new TouchableData[] { new JumpData(new Vec2(-2, 0), new Vec2(2, 0), 4f, new PrefabData("JumpPad", new Vec2(0, 0), 0f), "Jump") });

            // Writing the read copy again and matching the bytes shows the format drops nothing;
            // the field checks then show each value comes back in its own place.
            byte[] bytes = level.Serialise();
            LevelData back = LevelData.CreateLevelData(bytes);

            Assert.Equal(bytes, back.Serialise());
            Assert.Equal(new[] { 90, 60, 30 }, back.GameData.TargetStarTimes);
            Assert.Equal(new Vector3(0, 120, 10), back.GameData.CameraPosition);
            Assert.Equal("Farm", back.Scenery.PrefabName);
            Assert.True(back.FenceAreas.Single().UncuttableLines.ContainsKey(2));
            Assert.Equal(MovingObjectTypeEnum.Sheep, back.GoalAreas[0].Target.AnimalType);
            Assert.Equal(2, back.GoalAreas[0].Target.AnimalCount);
            Assert.Equal(MovingObjectTypeEnum.Pig, back.AnimalContainers[0].Target.AnimalType);
            // Moving objects come back in the order they were written: sheep first, then chicken.
            Assert.Equal(new[] { MovingObjectTypeEnum.Sheep, MovingObjectTypeEnum.Chicken }, back.MovingObjects.Select(m => m.MovingObjectType));
            Assert.Equal(new Vec2(-1, 0), back.MovingObjects.Last().Velocity);
            Assert.Equal(0.8f, back.CircleStaticColliders.Single().Restitution);
            Assert.Equal(4, back.LinesStaticColliders.Single().Points.Length);
            Assert.Equal(TouchableData.TouchableTypeEnum.Jump, back.Touchables.Single().Type);

            // the default camera position, turned: the turn is kept
            var stream = new MemoryStream();
            // The GameData is written straight into a stream, with camera height 137.5 and
            // rotation (80, 0, 0).
            new GameData("Grass01", new[] { 90, 60, 30 }, new Dictionary<string, string>(), "Light01",
                new Vector3(0, 137.5f, 0), new Vector3(80, 0, 0)).Serialise(new BinaryWriter(stream));
            // Writing leaves the stream at its end, so it is rewound before the BinaryReader
            // constructor reads it.
            stream.Position = 0;
            Assert.Equal(new Vector3(80, 0, 0), new GameData(new BinaryReader(stream)).CameraRotation);
        }

        [Fact]
        public void GoalTargetIsMetByAtLeastItsCountOfItsOwnKind()
        {
            // The target asks for 2 sheep; the 3 cows added next are a different kind and do not
            // help.
            var target = new Target(MovingObjectTypeEnum.Sheep, 2);
            var counter = new MovingObjectCounter();
            counter.AddToCount(MovingObjectTypeEnum.Sheep, 1, 0);
            counter.AddToCount(MovingObjectTypeEnum.Cow, 3, 0);
            // One sheep is short of the 2 that the target asks for.
            Assert.False(target.TargetMet(counter));

            // more than asked still meets it: the potential count of a goal includes overlapping fields
            counter.AddToCount(MovingObjectTypeEnum.Sheep, 2, 1);
            // After the further sheep are added, the sheep count is enough, so the target is met.
            Assert.True(target.TargetMet(counter));
        }
    }
}
