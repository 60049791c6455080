/*
 * Holds the play state of one fenced level: the areas the fence has split the field into, the
 * animals moving inside them, the goal areas and animal containers, and whether the level is
 * playing, won or lost. DoCut splits areas and their moving objects without drawing anything.
 * RefreshLevelRendering then tidies the fence lines, merges lines that join end to end and
 * rebuilds three combined meshes. Each physics step runs UpdatePhysics, which moves objects per
 * area, fills containers and tests for a win, while CheckForWin judges goal areas from the animals
 * wholly and partly inside them. OnGameOver is the only place the state leaves Playing, and it
 * notifies the listener once.
 */
namespace Assets.Scripts.Level.Game
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Assets.Scripts;
    using Assets.Scripts.Level.Data;
    using Assets.Scripts.Level.Unity;
    using Assets.Scripts.SimpleCollision;
    using Box2DX.Common;
    using UnityEngine;
    using Math = System.Math;

    public class FencedLevel : IFencedLevel
    {
        private const float SECONDS_FOR_GOAL_COMPLETE_ANIM = 1f;

        private readonly IFenceModelCreator m_FenceModelCreator;
        /// <summary>
        /// Wraps the root GameObject given to the constructor; its ObjectHolder parents every fence
        /// model, and its three mesh filters receive the merged post, in-goal post and shadow
        /// meshes built in RefreshFenceLines.
        /// </summary>
        private readonly FenceLineRoot m_FenceLineRoot;
        private readonly IGameEventListener m_GameEventListener;
        /// <summary>
        /// Grows when DoCut appends split pieces and shrinks in CheckForRedundantAreas; win, loss,
        /// physics and rendering checks all walk this list.
        /// </summary>
        private readonly List<FencedArea> m_Areas = new List<FencedArea>();
        /// <summary>
        /// Every object passed to AddMovingObject, kept level-wide for updating, pausing and touch
        /// queries; each one is also placed in one area's own list, and CheckContainers removes
        /// animals from the area list only, so they remain here.
        /// </summary>
        private readonly List<MovingObject> m_MovingObjects = new List<MovingObject>();
        private readonly List<GoalArea> m_GoalAreas = new List<GoalArea>();
        private readonly List<AnimalContainer> m_Containers = new List<AnimalContainer>();

        /// <summary>
        /// Starts as Playing, because that is the enum's first member and therefore its default
        /// value; OnGameOver moves it to Won or Lost once.
        /// </summary>
        private LevelStateEnum m_LevelState;
        /// <summary>
        /// Both completion flags start true when there is nothing of that kind to complete, so a
        /// level with no goals or no containers is judged only on the other kind.
        /// </summary>
        private bool m_ContainersComplete;
        private bool m_GoalsComplete;
        /// <summary>
        /// When set, CheckForWinCondition never declares a win, though a loss can still be raised
        /// through OnGameOver.
        /// </summary>
        private bool m_NeverComplete;

        public FencedLevel(
            IEnumerable<FencedAreaData> areaData, IFenceModelCreator fenceModelCreator, GoalAreaData[] goalAreas,
            AnimalContainerData[] containers, GameObject fenceLineRoot, IGameEventListener listener, bool neverComplete)
        {
            this.m_NeverComplete = neverComplete;
            this.m_ContainersComplete = containers.Length == 0;
            this.m_GoalsComplete = goalAreas.Length == 0;
            this.m_GameEventListener = listener;
            this.m_FenceLineRoot = new FenceLineRoot(fenceLineRoot);
            // Goals are built before the areas because TidyUp below reads GoalAreas when laying
            // out each area's fence lines.
            foreach (GoalAreaData goalArea in goalAreas)
            {
                GoalArea newGoalArea = GoalArea.CreateGoalArea(goalArea);
                this.m_GoalAreas.Add(newGoalArea);
            }

            foreach (AnimalContainerData container in containers)
            {
                AnimalContainer newContainer = AnimalContainer.CreateContainer(container);
                this.m_Containers.Add(newContainer);
            }

            this.m_FenceModelCreator = fenceModelCreator;
            foreach (FencedAreaData fencedAreaData in areaData)
            {
                var fencedArea = new FencedArea(fencedAreaData.Points, fencedAreaData.UncuttableLines, this);

                // might as well make it now
                fencedArea.RefreshAfterCut();

                // Each area is registered before TidyUp runs on it, so every area created earlier
                // in this loop is already in m_Areas at that point.
                this.AddNewArea(fencedArea);
                fencedArea.TidyUp(fenceModelCreator, this.GoalAreas, this, false);
            }

            // Passing true for the cut flag forces the first full fence-line build and mesh merge
            // for the starting areas.
            this.RefreshLevelRendering(true, false);
        }

        public void SetNeverComplete(bool value)
        {
            this.m_NeverComplete = value;
        }

        /// <summary>
        /// Returns the first goal in list order whose shape contains the point, or null when none
        /// does; overlapping goals are not told apart.
        /// </summary>
        public GoalArea IsPointInGoalArea(Vec2 point)
        {
            foreach (GoalArea goalArea in this.m_GoalAreas)
            {
                if (goalArea.ContainsPoint(point))
                {
                    return goalArea;
                }
            }

            return null;
        }

        public List<FencedArea> Areas
        {
            get
            {
                return this.m_Areas;
            }
        }

        public List<GoalArea> GoalAreas
        {
            get
            {
                return this.m_GoalAreas;
            }
        }

        /// <returns>
        /// True if any of the moving objects changed outward appearance
        /// </returns>
        public bool UpdateMovingObjects(float timeElapsed, CollisionEffectManager effectManager)
        {
            // Every object is updated; the loop does not stop at the first change, and the result
            // is true if any one of them reported one.
            var ret = false;
            foreach (MovingObject movingObject in this.m_MovingObjects)
            {
                bool madeStatePublic = movingObject.UpdateModel(timeElapsed, effectManager);
                if (madeStatePublic)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// The object joins the level list first, then the first area whose shape contains its
        /// position; if no area contains it, an exception is raised.
        /// </summary>
        public void AddMovingObject(MovingObject movingObject)
        {
            this.m_MovingObjects.Add(movingObject);
            foreach (FencedArea area in this.m_Areas)
            {
                if (area.ContainsPoint(movingObject.Position))
                {
                    area.AddMoving(movingObject);
                    return;
                }
            }

            throw new ApplicationException("Could not place moving in area");
        }

        /// <summary>
        /// Splits areas, fence lines and moving objects
        /// Doesn't do any rendering
        /// </summary>
        /// <returns>
        /// True if the fence was added
        /// </returns>
        public bool DoCut(Vec2 start, Vec2 end, List<Vec2> newPosts)
        {
            var didCut = false;
            var newAreasIfSplit = new List<List<FencedArea>>();
            // Extends the line backwards past start by ten times the cut's length: for start (0,
            // 0) and end (1, 0) this gives (-10, 0).
            Vec2 infiniteStart = start + (start - end) * 10f;
            // didCut is passed by reference, so any one area that accepts the cut makes it true
            // for the whole call.
            foreach (FencedArea area in this.m_Areas)
            {
                List<FencedArea> splitResult = area.Cut(
                    start, end, infiniteStart, ref didCut, this.m_FenceModelCreator, this, newPosts);
                if (splitResult != null)
                {
                    newAreasIfSplit.Add(splitResult);
                }
            }

            // New pieces are added only after the loop, because adding to m_Areas while iterating
            // it with foreach would throw.
            foreach (List<FencedArea> newAreas in newAreasIfSplit)
            {
                foreach (FencedArea area in newAreas)
                {
                    this.m_Areas.Add(area);

                    Debug.Log("adding new area");
                }
            }

            // After a successful cut every area is refreshed, not only the ones Cut returned
            // pieces for.
            if (didCut)
            {
                foreach (FencedArea area in this.m_Areas)
                {
                    area.RefreshAfterCut();
                }
            }

            return didCut;
        }

        /// <summary>
        /// Goals are checked first because CheckGoals sets m_GoalsComplete, which the win test
        /// reads next; a loss raised in CheckGoals moves the state off Playing, so the win test
        /// then does nothing.
        /// </summary>
        public void CheckForWin(out bool atLeastOneGoalWasCompleted, CollisionEffectManager effectManager)
        {
            this.CheckGoals(out atLeastOneGoalWasCompleted, effectManager);
            this.CheckForWinCondition(effectManager);
        }

        private void CheckForWinCondition(CollisionEffectManager effectManager)
        {
            // All four conditions must hold; once the state has left Playing this call has no
            // effect.
            if (!this.m_NeverComplete && this.m_GoalsComplete && this.m_ContainersComplete && this.IsPlaying())
            {
                this.OnGameOver(LevelStateEnum.Won, effectManager);
            }
        }

        /// <summary>
        /// Recomputes m_ContainersComplete from scratch. It is set true here and is cleared by any
        /// container still incomplete after taking what animals it can.
        /// </summary>
        private void CheckContainers()
        {
            this.m_ContainersComplete = true;
            foreach (AnimalContainer container in this.m_Containers)
            {
                if (container.IsComplete())
                {
                    continue;
                }

                foreach (FencedArea fencedArea in this.m_Areas)
                {
                    var toRemove = new List<MovingObject>();
                    foreach (MovingObject movingObject in fencedArea.MovingObjects)
                    {
                        // An animal is taken only if its type matches the container's target
                        // animal, the container still has room and its position lies inside the
                        // container. CanTakeAnimal is rechecked for each animal, so a container
                        // that fills up partway through stops taking more.
                        if (movingObject.MovingObjectType == container.Target.AnimalType && container.CanTakeAnimal()
                            && container.IsPointInside(movingObject.Position))
                        {
                            container.AddMoving(movingObject);
                            toRemove.Add(movingObject);
                        }
                    }

                    // Removal is deferred so the area's collection is not changed while it is
                    // being enumerated; each taken animal now belongs to the container instead of
                    // the area.
                    foreach (MovingObject tr in toRemove)
                    {
                        fencedArea.MovingObjects.Remove(tr);
                    }
                }

                // Checked after filling, so a container completed by this very pass does not clear
                // the flag.
                if (!container.IsComplete())
                {
                    this.m_ContainersComplete = false;
                }
            }
        }

        /// <summary>
        /// For each unfinished goal, compares what is surely inside it with what could still end up
        /// inside it. Example: a goal needing three animals, whose wholly inside areas hold two
        /// while a partly overlapping area holds one more, is incomplete but still alive; if the
        /// overlapping area held none, the potential count of two falls short and the level is
        /// lost.
        /// </summary>
        private void CheckGoals(out bool aGoalWasCompleted, CollisionEffectManager effectManager)
        {
            aGoalWasCompleted = false;
            var anyGoalAreaNotComplete = false;
            var goalsFinishedCount = 0;
            foreach (GoalArea goalArea in this.m_GoalAreas)
            {
                // Once a loss has been raised, the remaining goals are not examined.
                if (this.m_LevelState == LevelStateEnum.Lost)
                {
                    break;
                }

                // Finished goals are skipped, so they neither count as incomplete nor add to
                // goalsFinishedCount again.
                if (goalArea.IsComplete)
                {
                    continue; // have already done this bit
                }

                var movingObjectCounter = new MovingObjectCounter(); // gathered within this area
                var potentialMovingCounter = new MovingObjectCounter(); // gathered outside this area, but contained by these goals
                var wholeAreasInGoal = new List<FencedArea>();
                foreach (FencedArea fencedArea in this.m_Areas)
                {
                    // An area whose every point is inside the goal counts fully. An area with some
                    // points well inside, or whose outline overlaps the goal's shape, only adds to
                    // the potential count.
                    int numInside = goalArea.NumPointsInside(fencedArea.Points);
                    int numWellInside = goalArea.NumPointsWellInside(fencedArea.Points);
                    if (fencedArea.Points.Count == numInside)
                    {
                        wholeAreasInGoal.Add(fencedArea);
                        fencedArea.GetMovingObjectCount(movingObjectCounter, false);
                        // Whole areas also add to the potential counter, so their animals count
                        // towards what the goal could still reach.
                        fencedArea.GetMovingObjectPotentialCount(potentialMovingCounter);
                    }
                    else if (numWellInside > 0 || fencedArea.Overlaps(goalArea.ActualPoints))
                    {
                        // An overlapping area whose points are all almost inside the goal is
                        // flagged against this goal once; the IsAlmostComplete check prevents
                        // repeating it.
                        if (!fencedArea.IsAlmostComplete && goalArea.NumPointsAlmostInside(fencedArea.Points) == fencedArea.Points.Count)
                        {
                            fencedArea.SetAlmostComplete(goalArea);
                        }

                        fencedArea.GetMovingObjectPotentialCount(potentialMovingCounter);
                    }
                }

                // If what is wholly inside falls short, the goal stays open, and if even the
                // potential count falls short the level is lost.
                if (!goalArea.Target.TargetMet(movingObjectCounter))
                {
                    anyGoalAreaNotComplete = true;
                    if (!goalArea.Target.TargetMet(potentialMovingCounter))
                    {
                        this.OnGameOver(LevelStateEnum.Lost, effectManager);
                    }
                }
                else
                {
                    // this one is finished
                    // stuff that stops the default movement behaviour and converts
                    // anything still wandering loose to fenced

                    // need to stop the movement of both types
                    foreach (FencedArea fencedArea in wholeAreasInGoal)
                    {
                        // Only areas wholly inside the goal are stopped here; other areas touching
                        // it are handled through RecheckInGoal below.
                        fencedArea.StopMovement(MovingObject.StopMovementType.GoalComplete, goalArea, this.m_FenceModelCreator, effectManager);
                    }

                    // These achievements fire when a goal's animals were held in exactly two or
                    // exactly three whole areas.
                    if (wholeAreasInGoal.Count == 2)
                    {
                        GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.GoalWithTwoAreas, true);
                    }

                    if (wholeAreasInGoal.Count == 3)
                    {
                        GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.GoalWithThreeAreas, true);
                    }

                    // The dazed count comes from the wholly inside counter, so only dazed animals
                    // within the completed goal qualify.
                    if (movingObjectCounter.GetTotalDazedCount() > 0)
                    {
                        GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.CompleteGoalWithDazedAnimal, true);
                    }

                    // Marking the goal complete makes later calls skip it at the IsComplete check.
                    goalArea.SetToComplete();

                    aGoalWasCompleted = true;
                    goalsFinishedCount++;

                    // if another area
                    // has points inside and is complete - slide away its lines aswell (in the actual slide
                    // away, check what we want to do with the points inside the goal) and
                    // set a flag so it tidies up its lines
                    foreach (FencedArea fencedArea in this.m_Areas)
                    {
                        // Areas already stopped as whole members of this goal are excluded.
                        if (!wholeAreasInGoal.Contains(fencedArea))
                        {
                            fencedArea.RecheckInGoal(goalArea);
                        }
                    }
                }
            }

            // completing two or three at once is an achievement
            if (goalsFinishedCount == 2)
            {
                // goalsFinishedCount counts only goals finished during this call, so goals
                // finished on earlier calls do not add to these achievements.
                GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.CompleteTwoGoalAreasAtTheSameTime, true);
            }

            if (goalsFinishedCount == 3)
            {
                GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.CompleteThreeGoalAreasAtTheSameTime, true);
            }

            // Only goals examined in this call can clear the flag; with no goals, or with all of
            // them already finished, it becomes true.
            this.m_GoalsComplete = !anyGoalAreaNotComplete;

            // repeat this to go through any remaining loose moving
            foreach (AnimalContainer container in this.m_Containers)
            {
                // Containers can only cause a loss here; whether they are complete is tracked
                // separately by CheckContainers.
                if (this.m_LevelState == LevelStateEnum.Lost)
                {
                    break;
                }

                if (container.IsComplete())
                {
                    continue; // skip this bit
                }

                var potentialMovingCounter = new MovingObjectCounter(); // gathered outside this area, but contained by these goals
                foreach (FencedArea fencedArea in this.m_Areas)
                {
                    int numInside = container.NumPointsInside(fencedArea.Points);
                    // Any area with a point inside the container or an outline overlapping it adds
                    // its potential animals; if together they cannot meet the container's target,
                    // the level is lost.
                    if (numInside > 0 || fencedArea.Overlaps(container.Points))
                    {
                        fencedArea.GetMovingObjectPotentialCount(potentialMovingCounter);
                    }
                }

                if (!container.TargetMet(potentialMovingCounter))
                {
                    this.OnGameOver(LevelStateEnum.Lost, effectManager);
                }
            }
        }

        /// <summary>
        /// Skips all fence work when neither a cut nor a goal completion is reported.
        /// </summary>
        public void RefreshLevelRendering(bool didCut, bool atLeastOneGoalWasCompleted)
        {
            if (didCut || atLeastOneGoalWasCompleted)
            {
                this.RefreshFenceLines(atLeastOneGoalWasCompleted);
            }
        }

        /// <summary>
        /// Rebuilds fence visuals in three stages: each area tidies its own lines, lines needing a
        /// redraw that join end to end are merged under a shared parent line, and then every mesh
        /// under the holder is folded into three combined meshes.
        /// </summary>
        private void RefreshFenceLines(bool atLeastOneGoalWasCompleted)
        {
            foreach (FencedArea area in this.m_Areas)
            {
                area.TidyUp(this.m_FenceModelCreator, this.GoalAreas, this, atLeastOneGoalWasCompleted);
            }

            var allFenceLines = new List<FenceLine>();
            foreach (FencedArea area in this.m_Areas)
            {
                allFenceLines.AddRange(area.FenceLines);
            }

            var linesToCreate = new List<FenceLine>();
            var objectArray = new List<GameObject>();
            // Each unparented line that needs redrawing first tries to extend a combined line made
            // earlier in this pass, and only then looks ahead for a later partner to start a new
            // combined line. Lines are merged only when both are inside a goal or both are
            // outside.
            for (var i = 0; i < allFenceLines.Count; i++)
            {
                FenceLine line = allFenceLines[i];
                if (line.NeedsRedrawing)
                {
                    if (!line.IsChild)
                    {
                        var gotMatch = false;

                        // check against things already established as a new line
                        foreach (FenceLine otherLine in linesToCreate)
                        {
                            Vec2 newStart, newEnd;

                            if (line.IsInGoal == otherLine.IsInGoal && FenceLine.AreJoined(line, otherLine, out newStart, out newEnd))
                            {
                                gotMatch = true;
                                otherLine.Extend(newStart, newEnd);
                                line.SetParent(otherLine);
                                otherLine.AddChild(line, this.m_FenceModelCreator);
                                break;
                            }
                        }

                        if (!gotMatch)
                        {
                            // Only later lines are searched, and the search stops at the first
                            // partner; further lines that join the same run are picked up by the
                            // extend branch above on their own turn.
                            for (int j = i + 1; j < allFenceLines.Count; j++)
                            {
                                FenceLine otherLine = allFenceLines[j];
                                Vec2 newStart, newEnd;
                                if (otherLine.NeedsRedrawing && !otherLine.IsChild && line.IsInGoal == otherLine.IsInGoal
                                    && FenceLine.AreJoined(line, otherLine, out newStart, out newEnd))
                                {
                                    // The combined line spans the merged endpoints returned by
                                    // AreJoined and owns both original lines as children.
                                    var combined = new FenceLine(
                                        newStart, newEnd, this, false, false);
                                    linesToCreate.Add(combined);
                                    line.SetParent(combined);
                                    otherLine.SetParent(combined);
                                    combined.AddChild(line, this.m_FenceModelCreator);
                                    combined.AddChild(otherLine, this.m_FenceModelCreator);

                                    break;
                                }
                            }
                        }
                    }

                    // IsChild is read again because the merging above may have just made this line
                    // a child; child lines and standalone lines build their models with different
                    // flags.
                    if (line.IsChild)
                    {
                        line.CreateModelsIfNotExist(this.m_FenceModelCreator, this.m_FenceLineRoot.ObjectHolder, this.GoalAreas, true);
                    }
                    else
                    {
                        line.CreateModelsIfNotExist(this.m_FenceModelCreator, this.m_FenceLineRoot.ObjectHolder, this.GoalAreas, false);
                    }
                }

                // Every line, redrawn or not, adds its game objects to objectArray for this frame.
                line.GetGameObjectArray(objectArray, Time.frameCount);
            }

            // Combined lines get their models only after all merging is done, so a line extended
            // during the loop is built at its final length.
            foreach (FenceLine line in linesToCreate)
            {
                line.CreateModelsButNoStartPost(this.m_FenceModelCreator, this.m_FenceLineRoot.ObjectHolder, this.GoalAreas);
                line.GetGameObjectArray(objectArray, Time.frameCount);
            }

            MeshFilter postHolder = this.m_FenceLineRoot.PostHolderMeshFilter;
            // The previous combined meshes are destroyed before the new ones are built, so a
            // refresh does not leave the old meshes behind.
            UnityEngine.Object.Destroy(postHolder.sharedMesh);
            postHolder.mesh = null;
            MeshFilter goalPostHolder = this.m_FenceLineRoot.PostsInsideGoalHolderMeshFilter;
            UnityEngine.Object.Destroy(goalPostHolder.sharedMesh);
            goalPostHolder.mesh = null;
            MeshFilter shadowHolder = this.m_FenceLineRoot.ShadowHolderMeshFilter;
            UnityEngine.Object.Destroy(shadowHolder.sharedMesh);
            shadowHolder.mesh = null;

            // Every mesh filter under the holder is gathered, including those of lines that were
            // not redrawn, so the combined meshes cover every fence model under the holder.
            MeshFilter[] meshFilters = this.m_FenceLineRoot.ObjectHolder.GetComponentsInChildren<MeshFilter>();

            var postCombineInstances = new List<CombineInstance>();
            var goalPostCombineInstances = new List<CombineInstance>();
            var shadowCombineInstances = new List<CombineInstance>();
            for (var i = 0; i < meshFilters.Length; i++)
            {
                if (meshFilters[i].sharedMesh != null)
                {
                    // Meshes are sorted by name: shadow and line meshes go to the shadow mesh,
                    // names starting with InGoal go to the in-goal post mesh, and all others go to
                    // the post mesh. World matrices keep each piece in place after merging.
                    if (meshFilters[i].sharedMesh.name == "fence_shadow"
                        || meshFilters[i].sharedMesh.name == "fence_line")
                    {
                        var combine = new CombineInstance();
                        combine.mesh = meshFilters[i].sharedMesh;
                        combine.transform = meshFilters[i].transform.localToWorldMatrix;
                        shadowCombineInstances.Add(combine);
                    }
                    else if (meshFilters[i].sharedMesh.name.StartsWith("InGoal"))
                    {
                        var combine = new CombineInstance();
                        combine.mesh = meshFilters[i].sharedMesh;
                        combine.transform = meshFilters[i].transform.localToWorldMatrix;
                        goalPostCombineInstances.Add(combine);
                    }
                    else
                    {
                        var combine = new CombineInstance();
                        combine.mesh = meshFilters[i].sharedMesh;
                        combine.transform = meshFilters[i].transform.localToWorldMatrix;
                        postCombineInstances.Add(combine);
                    }
                }

                // Each individual renderer is switched off, including ones with no mesh, so only
                // the three combined meshes are drawn.
                meshFilters[i].renderer.enabled = false;
            }

            postHolder.mesh = new Mesh();
            postHolder.mesh.CombineMeshes(postCombineInstances.ToArray());
            goalPostHolder.mesh = new Mesh();
            goalPostHolder.mesh.CombineMeshes(goalPostCombineInstances.ToArray());
            shadowHolder.mesh = new Mesh();
            shadowHolder.mesh.CombineMeshes(shadowCombineInstances.ToArray());
        }

        private void AddNewArea(FencedArea area)
        {
            this.m_Areas.Add(area);
        }

        /// <summary>
        /// Cutter's already been damaged to the point it can't be damaged any further
        /// </summary>
        /// <param name="movingObjects">Moving touched by the fence - they keep track of the reason they needed to move away</param>
        public void CutterTouchedByMoving(List<MovingObject> movingObjects)
        {
            // achievements
            GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.HitAnAnimalWithTheFence, true);
            // The two-animal and three-animal achievements fire only for exactly those counts;
            // four or more earns neither.
            if (movingObjects.Count == 2)
            {
                GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.KnockTwoAnimalsOutAtTheSameTime, true);
            }
            else if (movingObjects.Count == 3)
            {
                GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.KnockThreeAnimalsOutAtTheSameTime, true);
            }

            // got hit by some moving objects
            // dazed and dizzy ones are subject too
            bool notAllDizzyOrDazed = false;
            foreach (MovingObject mov in movingObjects)
            {
                // Each animal records the cutter as the cause of its last hit, with a zero vector
                // as the accompanying value.
                mov.SetLastHit(MovingCollisionTypeEnum.Cutter, new Vec2(0, 0));
                if (!mov.IsDizzy)
                {
                    notAllDizzyOrDazed = true;
                }
            }

            // The listener gets true only when every animal in the list reports IsDizzy; an empty
            // list also gives true.
            this.m_GameEventListener.OnFenceStruck(!notAllDizzyOrDazed);
        }

        // used to decide whether to stop some of the things that happen before play begins
        public bool IsPlaying()
        {
            return this.m_LevelState == LevelStateEnum.Playing;
        }

        /// <summary>
        /// Only the first call made while Playing takes effect, so a later win cannot override a
        /// loss or the reverse, and the listener is told only once.
        /// </summary>
        private void OnGameOver(LevelStateEnum levelState, CollisionEffectManager effectManager)
        {
            if (this.m_LevelState != LevelStateEnum.Playing)
            {
                return;
            }

            this.m_LevelState = levelState;

            // stop everything moving - that were due to be stopped!

            // need to stop some, and dazed animals and any others that might still be moving slowy off their own accord
            foreach (FencedArea area in this.m_Areas)
            {
                // Every area is stopped with the GameOver type and no goal area.
                area.StopMovement(MovingObject.StopMovementType.GameOver, null, this.m_FenceModelCreator, effectManager);
            }

            // MUST do this after the areas otherwise, it could be a star area one,
            // which wouldn't be counted (because the star ones are considered separately from normal ones)
            if (this.m_LevelState == LevelStateEnum.Won)
            {
                this.m_GameEventListener.OnGameWon();
            }
            else if (this.m_LevelState == LevelStateEnum.Lost)
            {
                this.m_GameEventListener.OnGameOver();
            }
        }

        /// <summary>
        /// Pausing goes through the level-wide list, so animals already taken by containers are
        /// paused too.
        /// </summary>
        public void PauseMovingObjects()
        {
            foreach (MovingObject movingObject in this.m_MovingObjects)
            {
                movingObject.Pause();
            }
        }

        public void UnPauseMovingObjects()
        {
            foreach (MovingObject movingObject in this.m_MovingObjects)
            {
                movingObject.UnPause();
            }
        }

        /// <summary>
        /// Releases the areas with the given creator, then the goals, the containers and the
        /// fence-line root.
        /// </summary>
        public void Dispose(IFenceModelCreator modelCreator)
        {
            foreach (FencedArea area in this.m_Areas)
            {
                area.Dispose(modelCreator);
            }

            foreach (GoalArea goalArea in this.m_GoalAreas)
            {
                goalArea.Dispose();
            }

            foreach (AnimalContainer animalContainer in this.m_Containers)
            {
                animalContainer.Dispose();
            }

            this.m_FenceLineRoot.Dispose();
        }

        /// <summary>
        /// Runs physics for each area, then fills containers and tests for a win; goal checks are
        /// not done here but in CheckForWin.
        /// </summary>
        public void UpdatePhysics(
          float timestep, CollisionLine[] cutterLines, int cutterLineCount,
          List<MovingObject> movingObjectsTouchedByCutter, List<StaticColliderCircle> staticColliderCircle, List<StaticColliderRectangle> staticColliderRectangle,
          CollisionEffectManager effectManager)
        {
            foreach (FencedArea area in this.Areas)
            {
                area.UpdatePhysics(
                timestep, cutterLines, cutterLineCount,
                movingObjectsTouchedByCutter, staticColliderCircle, staticColliderRectangle);
            }

            this.CheckContainers(); // do here, cos it doesn't modify model
            this.CheckForWinCondition(effectManager); // winning required no areas not pre-complete and no moving outside the areas
        }

        /// <summary>
        /// Only used for detecting when the player is dragging along the wall
        /// </summary>
        public bool AreAnyMovingTouchingLine(CollisionLine collisionLine)
        {
            // Stops at the first area reporting contact.
            foreach (FencedArea area in this.Areas)
            {
                if (area.AreAnyMovingTouchingLine(collisionLine))
                {
                    return true;
                }
            }

            return false;
        }

        public void Shake()
        {
            foreach (FencedArea area in this.m_Areas)
            {
                area.Shake();
            }
        }

        /// <summary>
        /// Used when the player is using the collector
        /// </summary>
        public MovingObject CheckIfTouchMoving(Vec2 physicsPos, float extraRadiiForTouch)
        {
            // Picks the nearest object within reach. Reach is the object's radius plus the extra
            // amount, but never below FenceDrawer.MIN_TOUCH_AREA. Distances are compared squared,
            // and on a tie the earlier object is kept.
            var smallestSqrDist = float.MaxValue;
            MovingObject result = null;

            foreach (MovingObject movingObject in this.m_MovingObjects)
            {
                Vec2 diff = movingObject.PhysicsData.Position - physicsPos;
                float checkDist = Mathf.Max(FenceDrawer.MIN_TOUCH_AREA, movingObject.PhysicsData.Radius + extraRadiiForTouch);
                if (diff.LengthSquared() <= Math.Pow(checkDist, 2) && diff.LengthSquared() < smallestSqrDist)
                {
                    result = movingObject;
                    smallestSqrDist = diff.LengthSquared();
                }
            }

            return result;
        }

        /// <summary>
        /// Used for mouse overs of moving objects (which currently are only dizzy ones)
        /// to work out whether or not a click on them is a collector thing or the start
        /// of a dragging gesture
        /// </summary>
        public MovingObject CheckClosestMovingWhoseCentreIsInsideCircleNotJumpingOrDizzy(MovingCircle circle, bool includeMovingRadii)
        {
            // Skips jumping and dazed objects. Reach is the circle's radius, plus the object's
            // radius when includeMovingRadii is set, with a floor of 6: a circle of radius 3 and
            // an object of radius 2 give max(6, 5) = 6, so any centre within squared distance 36
            // qualifies, and the closest one wins.
            var smallestSqrDist = float.MaxValue;
            MovingObject result = null;

            foreach (MovingObject movingObject in this.m_MovingObjects)
            {
                if (movingObject.State == MovingObject.MovingObjectState.Jumping || movingObject.State == MovingObject.MovingObjectState.Dazed)
                {
                    continue; // not suitable
                }

                Vec2 diff = movingObject.PhysicsData.Position - circle.Position;
                float checkDist = Mathf.Max(6f, circle.Radius + (includeMovingRadii ? movingObject.PhysicsData.Radius : 0f));
                if (diff.LengthSquared() <= Math.Pow(checkDist, 2) && diff.LengthSquared() < smallestSqrDist)
                {
                    result = movingObject;
                    smallestSqrDist = diff.LengthSquared();
                }
            }

            return result;
        }

        /// <summary>
        /// Used for mouse overs of moving objects (which currently are only dizzy ones)
        /// to work out whether or not a click on them is a collector thing or the start
        /// of a dragging gesture
        /// </summary>
        public MovingObject CheckClosestMovingWhoseCentreIsInsideCircleNotJumpingOrDizzy(Vec2 position, CollisionPolygon collisionPolygon)
        {
            // Applies the same state filter as the circle overload, but an object qualifies when
            // its centre lies inside the polygon; among those, the one nearest to position wins.
            var smallestSqrDist = float.MaxValue;
            MovingObject result = null;

            foreach (MovingObject movingObject in this.m_MovingObjects)
            {
                if (movingObject.State == MovingObject.MovingObjectState.Jumping || movingObject.State == MovingObject.MovingObjectState.Dazed)
                {
                    continue; // not suitable
                }

                if (collisionPolygon.IsCentreInside(movingObject.PhysicsData))
                {
                    var thisSqrDist = (movingObject.PhysicsData.Position - position).LengthSquared();
                    if (thisSqrDist < smallestSqrDist)
                    {
                        result = movingObject;
                        smallestSqrDist = thisSqrDist;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first area in list order that contains the point, or null.
        /// </summary>
        public FencedArea IsPointInArea(Vec2 point)
        {
            foreach (FencedArea area in this.m_Areas)
            {
                if (area.ContainsPoint(point))
                {
                    return area;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes every area whose potential animal count is zero; areas are collected first so
        /// m_Areas is not modified during enumeration.
        /// </summary>
        public void CheckForRedundantAreas(FenceModelCreator fenceModelCreator)
        {
            var removeThese = new List<FencedArea>();
            foreach (FencedArea area in this.m_Areas)
            {
                var movingObjectCounter = new MovingObjectCounter();
                area.GetMovingObjectPotentialCount(movingObjectCounter);
                if (movingObjectCounter.GetTotalCount() == 0)
                {
                    removeThese.Add(area);
                }
            }

            foreach (FencedArea area in removeThese)
            {
                // calls dispose on the stuff within the area
                area.Dispose(fenceModelCreator);
                this.m_Areas.Remove(area);
            }
        }

        /// <param name="mouseLocation">Mouse location</param>
        public void CheckContainersMouseDown(Vec2 mouseLocation)
        {
            // Every container under the mouse is notified, not just the first.
            foreach (AnimalContainer animalContainer in this.m_Containers)
            {
                if (animalContainer.IsTouched(mouseLocation))
                {
                    animalContainer.Touched();
                }
            }
        }

        /// <summary>
        /// Starts the appear step of each goal and then each container.
        /// </summary>
        public void OnAppear(MasterController baseController)
        {
            foreach (GoalArea goalArea in this.m_GoalAreas)
            {
                goalArea.OnAppear();
            }

            foreach (AnimalContainer animalContainer in this.m_Containers)
            {
                animalContainer.OnAppear();
            }
        }

        /// <summary>
        /// Playing is listed first, so it is the value m_LevelState holds until a game-over.
        /// </summary>
        public enum LevelStateEnum
        {
            Playing,
            Won,
            Lost
        }
    }
}
