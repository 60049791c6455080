using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Data.Touchables;
using Assets.Scripts.Level.Types;
using Assets.Scripts.Level.Unity.Touchables;
using Box2DX.Common;
using UnityEngine;

namespace Assets.Scripts.Engine
{
    // Builds the LevelData of the open authoring scene. The scene is laid out flat (x, z) and holds:
    // "Level" with the LevelProperties (the level's camera is the main camera); under "Fences" one object per
    // fence with its FenceProperties, its children being the fence's points in order; and, under the holders
    // the game itself fills (Scenery, GoalAreas, Containers, Animals, StaticColliders, Touchables), instances
    // of the prefabs in the Resources folder of the same name, their polygons in a "Points" child, which the game
    // drops when it places them (a container's touch area in "Touch"; a jump's start and end as the two "Points").
    public static class LevelDataCreator
    {
        public static LevelData CreateFromUnityScene()
        {
            var level = GameObject.Find("Level").GetComponent<LevelProperties>();
            Transform camera = Camera.main.transform;
            var levelNames = level.GetLocalisedLevelNames()
                .Where(name => !string.IsNullOrEmpty(name.Value))
                .ToDictionary(name => name.Key, name => name.Value);
            var gameData = new GameData(
                level.Grass.name, level.TargetStarTimes, levelNames, level.Light.name, camera.position, camera.rotation.eulerAngles);

            Transform scenery = Holder("Scenery").First();
            var sceneryData = new PrefabData(PrefabName(scenery), scenery.position.ThrowAwayY(), YRotation(scenery));

            var fences = Holder("Fences").Select(fence => new FencedAreaData(
                Points(fence), fence.GetComponent<FenceProperties>().UncuttableLines.ToDictionary(line => line, line => true)));

            var goalAreas = Holder("GoalAreas").Select(goal => new GoalAreaData(
                Points(goal.FindChild("Points")), goal.GetComponent<GoalAreaProperties>().GetTargetData(),
                PrefabName(goal), Position(goal), YRotation(goal)));

            var containers = Holder("Containers").Select(container => new AnimalContainerData(
                Points(container.FindChild("Points")), Points(container.FindChild("Touch")),
                container.GetComponent<GoalAreaProperties>().GetTargetData(), PrefabName(container), Position(container), YRotation(container)));

            var animals = Holder("Animals").Select(animal => animal.GetComponent<MovingObjectProperties>()).Select(animal => new MovingObjectData(
                animal.MovingObjectType, Position(animal.transform), new Vec2(animal.VelocityX, animal.VelocityY)));

            var circles = new List<StaticColliderDataCircle>();
            var lines = new List<StaticColliderDataLines>();
            foreach (Transform collider in Holder("StaticColliders"))
            {
                var circle = collider.GetComponent<StaticColliderCircleProperties>();
                if (circle != null)
                {
                    circles.Add(new StaticColliderDataCircle(
                        circle.Radius, circle.Restitution, PrefabName(collider), Position(collider), YRotation(collider)));
                }
                else
                {
                    lines.Add(new StaticColliderDataLines(
                        Points(collider.FindChild("Points")), collider.GetComponent<StaticColliderRectangleProperties>().Restitution,
                        PrefabName(collider), Position(collider), YRotation(collider)));
                }
            }

            var touchables = Holder("Touchables").Select(touchable =>
            {
                var jump = touchable.GetComponent<JumpProperties>();
                Vec2[] ends = Points(touchable.FindChild("Points"));
                var prefab = new PrefabData(PrefabName(touchable), Position(touchable), YRotation(touchable));
                return (TouchableData)new JumpData(ends[0], ends[1], jump.Radius, prefab, jump.AnimationName);
            });

            return new LevelData(gameData, sceneryData, fences, goalAreas, containers, animals, circles, lines, touchables);
        }

        // the objects under a holder; a level without such objects has no holder
        private static IEnumerable<Transform> Holder(string holderName)
        {
            GameObject holder = GameObject.Find(holderName);
            if (holder == null)
            {
                return new Transform[0];
            }
            return holder.transform.Cast<Transform>().ToArray();
        }

        private static Vec2[] Points(Transform pointsParent)
        {
            return pointsParent.Cast<Transform>().Select(Position).ToArray();
        }

        private static Vec2 Position(Transform transform)
        {
            return transform.position.ToPhysicsFrom2D();
        }

        private static float YRotation(Transform transform)
        {
            return transform.rotation.eulerAngles.y;
        }

        // the Resources name of a prefab instance: its name without "(Clone)" or a " (n)" copy number
        private static string PrefabName(Transform instance)
        {
            string name = instance.name.Replace("(Clone)", string.Empty);
            int copyNumber = name.LastIndexOf(" (");
            if (copyNumber > 0 && name.EndsWith(")"))
            {
                name = name.Substring(0, copyNumber);
            }
            return name.Trim();
        }
    }
}
