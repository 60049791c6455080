/*
 * Lays fence post-and-strut models along a straight segment between two points. It takes the
 * models from an IFenceModelCreator and stretches the struts so that a whole number of them spans
 * the segment exactly. Lines can be linked as parent and children: removing a child's models also
 * removes its parent's models and, through DisposeMaster, every sibling's, and batching walks up
 * to the parent. Goal-area flags choose which post variants are used, and they clear the models so
 * that the next CreateModelsIfNotExist rebuilds them. AreJoined merges two collinear, overlapping
 * lines into one extent, and the cutting-fence methods reveal, explode or hide posts along a
 * moving line.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Level.Game;
using Assets.Scripts.SimpleCollision;
using Box2DX.Common;
using UnityEngine;
using GoalArea = Assets.Scripts.Level.Game.GoalArea;
using Math = System.Math;

namespace Assets.Scripts.Level.Unity
{
    public class FenceLine
    {
        /// <summary>
        /// Lines shorter than this get no models at all, so NeedsRedrawing stays true for them.
        /// </summary>
        private const float MIN_LINE_SIZE_FOR_POST_LINE = 0.75f;
        /// <summary>
        /// Length of one unscaled strut; each line picks a post count near len / 3.91 and scales
        /// every strut by the real spacing divided by this value.
        /// </summary>
        private const float NORMAL_STRUT_LENGTH = 3.91f;
        private Vec2 m_Start;
        private Vec2 m_End;

        /// <summary>
        /// Posts in order from the start point outward, with the start post first; an empty list
        /// means the line is not drawn.
        /// </summary>
        private readonly List<PreAllocatedFencePost> m_Models = new List<PreAllocatedFencePost>();

        /// <summary>
        /// Set by SetParent; cleared by the parent's DisposeMaster or when this line removes its
        /// own and its parent's models.
        /// </summary>
        private FenceLine m_DependentParent;
        private readonly List<FenceLine> m_DependentChild = new List<FenceLine>();
        /// <summary>
        /// Built lazily by the CollisionLine property and dropped by Adjust.
        /// </summary>
        private CollisionLine m_CollisionLine;
        private readonly bool m_Uncuttable;
        private readonly bool m_PrevLineIsUncuttable;

        /// <summary>
        /// Frame id of the last GetGameObjectArray call that added this line's objects, so a parent
        /// reached from several children is added only once per frame.
        /// </summary>
        private int m_LastBatched;
        private readonly bool m_IsCuttingFence;

        private bool m_IsInGoal;
        private readonly List<PreAllocatedGameObject> m_FencePartsInGoalArea = new List<PreAllocatedGameObject>();
        /// <summary>
        /// When set on a line that is not itself in goal, its start post uses the
        /// InGoalStartStrutOutside variant.
        /// </summary>
        private bool m_PreviousIsInGoal;

        /// <summary>
        /// Used for the cutting fence; both uncuttable flags stay false, so models are drawn
        /// whenever the line is long enough.
        /// </summary>
        public FenceLine(Vec2 start, Vec2 end)
        {
            m_Start = start;
            m_End = end;
            m_IsCuttingFence = true;
        }

        /// <summary>
        /// The two flags are fixed for the life of the line: an uncuttable line never gets models,
        /// and a line that follows an uncuttable one hides its start post.
        /// </summary>
        public FenceLine(Vec2 start, Vec2 end, IFencedLevel fencedLevel, bool uncuttable = false, bool prevLineIsUncuttable = false)
        {
            m_Start = start;
            m_End = end;
            m_Uncuttable = uncuttable;
            m_PrevLineIsUncuttable = prevLineIsUncuttable;
        }

        /// <summary>
        /// In-goal takes priority over previous-in-goal; the plain Start variant is used only when
        /// neither flag is set.
        /// </summary>
        private PreAllocatedFencePost GetNewStartPost(IFenceModelCreator fenceModelCreator, Vec2 position, float rotation)
        {
            if (m_IsInGoal)
            {
                return fenceModelCreator.CreatePost(position, rotation, LevelEngine.FencePostTypeEnum.InGoalStart);
            }

            if (m_PreviousIsInGoal)
            {
                return fenceModelCreator.CreatePost(position, rotation, LevelEngine.FencePostTypeEnum.InGoalStartStrutOutside);
            }

            return fenceModelCreator.CreatePost(position, rotation, LevelEngine.FencePostTypeEnum.Start);
        }

        /// <summary>
        /// Middle posts depend only on m_IsInGoal; m_PreviousIsInGoal affects the start post alone.
        /// </summary>
        private PreAllocatedFencePost GetNewMiddlePost(IFenceModelCreator fenceModelCreator, Vec2 position, float rotation)
        {
            if (m_IsInGoal)
            {
                return fenceModelCreator.CreatePost(position, rotation, LevelEngine.FencePostTypeEnum.InGoalMiddle);
            }

            return fenceModelCreator.CreatePost(position, rotation, LevelEngine.FencePostTypeEnum.Middle);
        }


        /// <summary>
        /// Does nothing if models already exist, so callers must clear them (Dispose, Adjust or the
        /// goal setters) before the line can be redrawn with new endpoints or variants.
        /// </summary>
        private void CreateModelsIfNotExist(IFenceModelCreator modelCreator, Transform makeRootOf, Vec2 start, Vec2 end, List<GoalArea> goalAreas, bool onlyDrawStart = false, bool dontDrawStart = false)
        {
            // A line after an uncuttable one keeps its start post hidden, whichever public
            // overload called this.
            if (m_PrevLineIsUncuttable)
            {
                dontDrawStart = true;
            }
            if (m_Uncuttable)
            {
                return;
            }

            if (m_Models.Count > 0)
            {
                return;
            }

            Vec2 diff = end - start;
            float len = diff.Length();

            if (len < MIN_LINE_SIZE_FOR_POST_LINE)
            {
                return;
            }


            PreAllocatedFencePost instance;
            // Heading in degrees with Y negated, used as the rotation of every post on this line.
            float angle = Mathf.Atan2(-diff.Y, diff.X) * Mathf.Rad2Deg;

            // A single start post with no strut, marking a point rather than a span.
            if (onlyDrawStart)
            {
                instance = GetNewStartPost(modelCreator, start, angle);
                instance.NoStrut();

                m_Models.Add(instance);

                if (makeRootOf != null)
                {
                    instance.Transform.parent = makeRootOf;
                }
            }
            else
            {

                // Worked example: len 10 gives 10 / 3.91 = 2.56, truncated to 2; a line between
                // 0.75 and 3.91 long truncates to 0 and is forced to 1.
                int numberOfDraws = (int)(len / NORMAL_STRUT_LENGTH);
                if (numberOfDraws == 0)
                {
                    numberOfDraws = 1;
                }

                // determine if we minimize the inverse of over
                float over = len - (numberOfDraws * NORMAL_STRUT_LENGTH);
                // For len 10, over = 10 - 7.82 = 2.18 and under = 10 - 11.73 = -1.73, so the count
                // rises to 3 because one more strut is the closer fit.
                float under = len - ((numberOfDraws + 1) * NORMAL_STRUT_LENGTH);
                if (Math.Abs(over) > Math.Abs(under))
                {
                    numberOfDraws++;
                }

                float drawAt = 0;
                // For len 10 and 3 draws, posts sit 3.333 apart and scaler is 3.333 / 3.91 =
                // 0.853; posts go at 0, 3.333 and 6.667, and the last strut reaches the end point
                // with no post placed there.
                float distancePerDraw = len / numberOfDraws; // roughly 3.91f
                float scaler = distancePerDraw / NORMAL_STRUT_LENGTH;

                instance = GetNewStartPost(modelCreator, start, angle);

                instance.SetStrutScale(scaler);

                m_Models.Add(instance);

                if (makeRootOf != null)
                {
                    instance.Transform.parent = makeRootOf;
                }

                // The hidden start post still stays in m_Models, so ShowFenceLength and the
                // exploding copy count it like any other post.
                if (dontDrawStart)
                {
                    instance.HidePost();
                }


                // The start post used up one draw and one spacing; the loop places the rest.
                drawAt += distancePerDraw;
                numberOfDraws--;

                Vec2 unit = diff;
                unit.Normalize();

                for (; numberOfDraws > 0; numberOfDraws--)
                {
                    Vec2 position = start + unit * drawAt;
                    instance = GetNewMiddlePost(modelCreator, position, angle);
                    instance.SetStrutScale(scaler);
                    m_Models.Add(instance);

                    if (makeRootOf != null)
                    {
                        instance.Transform.parent = makeRootOf;
                    }

                    drawAt += distancePerDraw;
                }
            }
        }


        /// <summary>
        /// Only collinear pairs qualify: both ends of otherFenceLine must lie on fenceLine's line.
        /// An endpoint equal, within tolerance, to an end of the other line counts as inside it. On
        /// true the out values span the union of both lines; on false both are zero vectors.
        /// </summary>
        public static bool AreJoined(FenceLine fenceLine, FenceLine otherFenceLine, out Vec2 startExtent, out Vec2 endExtent)
        {
            if (MyCollision.IsPointOnLine(fenceLine.Start, fenceLine.End, otherFenceLine.Start) &&
                MyCollision.IsPointOnLine(fenceLine.Start, fenceLine.End, otherFenceLine.End))
            {
                bool otherStartInLine = (!otherFenceLine.Start.EqualWithTolerance(fenceLine.Start) &&
                          !otherFenceLine.Start.EqualWithTolerance(fenceLine.End)) ?
                         MyCollision.CheckPointOnLineIsWithinLine(fenceLine.Start, fenceLine.End,
                             otherFenceLine.Start) : true;
                bool otherEndInLine = (!otherFenceLine.End.EqualWithTolerance(fenceLine.Start) &&
                          !otherFenceLine.End.EqualWithTolerance(fenceLine.End)) ?
                         MyCollision.CheckPointOnLineIsWithinLine(fenceLine.Start, fenceLine.End, otherFenceLine.End) : true;

                // otherFenceLine lies wholly within fenceLine, so fenceLine's own extent is the
                // union.
                if (otherStartInLine && otherEndInLine)
                {
                    startExtent = fenceLine.m_Start;
                    endExtent = fenceLine.m_End;
                    return true;
                }

                bool startInOtherLine = (!fenceLine.Start.EqualWithTolerance(otherFenceLine.Start) &&
                          !fenceLine.Start.EqualWithTolerance(otherFenceLine.End)) ?
                         MyCollision.CheckPointOnLineIsWithinLine(otherFenceLine.Start, otherFenceLine.End,
                             fenceLine.Start) : true;
                bool endInOtherLine = (!fenceLine.End.EqualWithTolerance(otherFenceLine.Start) &&
                          !fenceLine.End.EqualWithTolerance(otherFenceLine.End)) ?
                         MyCollision.CheckPointOnLineIsWithinLine(otherFenceLine.Start, otherFenceLine.End,
                             fenceLine.End) : true;

                // fenceLine lies wholly within otherFenceLine.
                if (startInOtherLine && endInOtherLine)
                {
                    startExtent = otherFenceLine.m_Start;
                    endExtent = otherFenceLine.m_End;
                    return true;
                }

                // Does start of fenceline and the end or start of otherline intersect
                if (otherStartInLine || otherEndInLine)
                {
                    // A partial overlap whose inside point is a shared endpoint means the lines
                    // only touch end to end, for example 0–5 and 5–10, and they are not joined.
                    if (otherStartInLine)
                    {
                        if (otherFenceLine.Start.EqualWithTolerance(fenceLine.Start) ||
                            otherFenceLine.Start.EqualWithTolerance(fenceLine.End))
                        {
                            startExtent = new Vec2(0, 0);
                            endExtent = new Vec2(0, 0);
                            return false;
                        }
                    }

                    if (otherEndInLine)
                    {
                        if (otherFenceLine.End.EqualWithTolerance(fenceLine.Start) ||
                            otherFenceLine.End.EqualWithTolerance(fenceLine.End))
                        {
                            startExtent = new Vec2(0, 0);
                            endExtent = new Vec2(0, 0);
                            return false;
                        }
                    }

                    // Lines running in opposite directions: fenceLine 0→10 with other 15→5 gives
                    // 0→15.
                    if (otherEndInLine && endInOtherLine)
                    {
                        startExtent = fenceLine.Start;
                        endExtent = otherFenceLine.Start;
                        return true;
                    }
                    // Also opposite directions: fenceLine 0→10 with other 5→-5 gives 10→-5.
                    if (otherStartInLine && startInOtherLine)
                    {
                        startExtent = fenceLine.End;
                        endExtent = otherFenceLine.End;
                        return true;
                    }


                    // Same direction, with other extending past the end: fenceLine 0→10 with other
                    // 5→15 gives 0→15.
                    if (otherStartInLine)
                    {
                        startExtent = fenceLine.Start;
                        endExtent = otherFenceLine.End;
                        return true;
                    }
                    // Same direction, with other extending before the start: fenceLine 0→10 with
                    // other -5→5 gives -5→10.
                    if (startInOtherLine)
                    {
                        startExtent = otherFenceLine.Start;
                        endExtent = fenceLine.End;
                        return true;
                    }
                }
            }

            // Reached when the lines are not collinear or when their overlap matches none of the
            // cases above.
            startExtent = new Vec2(0, 0);
            endExtent = new Vec2(0, 0);
            return false;
        }

        public Vec2 Start
        {
            get { return m_Start; }
        }

        public Vec2 End
        {
            get { return m_End; }
        }

        /// <summary>
        /// Removes this line's models and, if it has a parent, the parent's models and those of all
        /// the parent's children, unlinking them.
        /// </summary>
        public void Dispose(IFenceModelCreator modelCreator)
        {
            RemoveModelsAndParentModels(modelCreator);
        }

        private void RemoveModelsAndParentModels(IFenceModelCreator modelCreator)
        {
            RemoveModels(modelCreator);
            if (m_DependentParent != null)
            {
                m_DependentParent.DisposeMaster(modelCreator);
            }
            m_DependentParent = null;
        }

        /// <summary>
        /// Afterwards the children keep no link back and leave the child list, so each of them will
        /// need redrawing.
        /// </summary>
        public void DisposeMaster(IFenceModelCreator modelCreator)
        {
            RemoveModels(modelCreator);
            foreach (FenceLine fl in m_DependentChild)
            {
                fl.RemoveModels(modelCreator);
                fl.m_DependentParent = null;
            }
            m_DependentChild.Clear();
        }

        /// <summary>
        /// Each post goes back, through the creator, to the pool matching its PostType.
        /// </summary>
        private void RemoveModels(IFenceModelCreator modelCreator)
        {
            foreach (PreAllocatedFencePost post in m_Models)
            {
                modelCreator.RemovePost(post);
            }
            m_Models.Clear();
        }

        /// <summary>
        /// Appends every post GameObject and then the parent's; a line with no models adds nothing
        /// and does not reach its parent.
        /// </summary>
        public void GetGameObjectArray(List<GameObject> list, int frameId)
        {
            if (m_LastBatched != frameId && m_Models.Count > 0)
            {
                m_LastBatched = frameId;
                for (int x = 0; x < m_Models.Count; x++)
                {
                    list.Add(m_Models[x].GameObject);
                }
                if (m_DependentParent != null)
                {
                    m_DependentParent.GetGameObjectArray(list, frameId);
                }
            }
        }

        /// <summary>
        /// Hides the posts without returning them to the pool, so Show can restore them; false is
        /// the same flag that ShowFenceLength passes as playSound.
        /// </summary>
        public void Hide()
        {
            foreach (PreAllocatedFencePost post in m_Models)
            {
                post.DisableRendering(false);
            }
        }

        public void Show()
        {
            foreach (PreAllocatedFencePost post in m_Models)
            {
                post.EnableRendering(false);
            }
        }

        /// <summary>
        /// Reveals posts from the start until their summed strut lengths (NORMAL_STRUT_LENGTH times
        /// each strut's local Y scale) reach fenceLength. The post whose strut crosses that length
        /// is still shown, and all later posts are hidden. With spacing about 3.95 and fenceLength
        /// 10, sums of 3.95 and 7.9 show, 11.84 shows as the crossing post, and the fourth post is
        /// hidden.
        /// </summary>
        public void ShowFenceLength(float fenceLength, bool playSound = false, PreAllocatedFencePost cuttingLineEndPost = null)
        {
            float scanningLineLength = 0;
            bool scanningPartOfFence = true;
            bool needsToHideFenceEnd = true;
            foreach (PreAllocatedFencePost post in m_Models)
            {
                scanningLineLength += NORMAL_STRUT_LENGTH * post.Strut.Transform.localScale.y;
                if (scanningLineLength < fenceLength)
                {
                    post.EnableRendering(playSound);
                }
                else
                {
                    if (needsToHideFenceEnd)
                    {
                        post.EnableRendering(playSound);
                        needsToHideFenceEnd = false;
                    }
                    else
                    {
                        post.DisableRendering(playSound);
                        if (scanningPartOfFence && cuttingLineEndPost != null)
                        {
                            // Move the head/tail to;
                            cuttingLineEndPost.EnableRendering(false);
                            cuttingLineEndPost.NoStrut();

                            // Only the first hidden post hands its rotation and position to
                            // cuttingLineEndPost, because scanningPartOfFence turns false right
                            // after.
                            cuttingLineEndPost.Transform.rotation = post.Transform.rotation;
                            cuttingLineEndPost.Transform.position = post.Transform.position;
                        }

                        scanningPartOfFence = false;
                    }
                }
            }
        }

        /// <summary>
        /// Requires at least one model whose transform has a parent. Makes one hidden copy of
        /// explodeModel per post, in m_Models order, so ExplodeVisibleFence can pair them by index;
        /// the shared parent takes the pose of the first post's parent.
        /// </summary>
        public GameObject[] CreateExplodingCopy(GameObject explodeModel, GameObject explodingCuttingFenceParent)
        {
            GameObject[] copy = new GameObject[m_Models.Count];

            int i = 0;
            explodingCuttingFenceParent.transform.position = m_Models[0].Transform.parent.position;
            explodingCuttingFenceParent.transform.rotation = m_Models[0].Transform.parent.rotation;
            foreach (PreAllocatedFencePost post in m_Models)
            {
                GameObject go = (GameObject)UnityEngine.Object.Instantiate(explodeModel);
                copy[i] = go;

                Transform trans = go.transform;
                trans.position = post.Transform.position;
                trans.rotation = post.Transform.rotation;
                trans.parent = explodingCuttingFenceParent.transform;

                go.renderer.enabled = false;
                i++;
            }
            return copy;
        }

        /// <summary>
        /// explodingModels must be at least as long as m_Models and in the same order, as
        /// CreateExplodingCopy returns them. Only posts visible right now get a shown copy with its
        /// animation played; every real post is hidden.
        /// </summary>
        public void ExplodeVisibleFence(GameObject[] explodingModels, GameObject explodingCuttingFenceParent)
        {
            int i = 0;
            explodingCuttingFenceParent.transform.position = m_Models[0].Transform.parent.position;
            explodingCuttingFenceParent.transform.rotation = m_Models[0].Transform.parent.rotation;

            foreach (PreAllocatedFencePost post in m_Models)
            {
                GameObject go = explodingModels[i];
                if (post.IsVisible)
                {
                    go.renderer.enabled = true;
                    Animation animation = go.GetComponent<Animation>();
                    animation.Play();
                }
                else
                {
                    go.renderer.enabled = false;
                }
                post.DisableRendering(false);
                i++;
            }
        }

        public void OnInsideCompletedGoalArea(GoalArea area)
        {
        }

        public void CreateModelsIfNotExist(IFenceModelCreator modelCreator, Transform cuttingFenceLineRootTransform, List<GoalArea> goalAreas, bool onlyDrawStart = false)
        {
            // Forwards this line's own endpoints; the start post stays drawn unless the previous
            // line is uncuttable.
            CreateModelsIfNotExist(modelCreator, cuttingFenceLineRootTransform, m_Start, m_End, goalAreas, onlyDrawStart);
        }

        public void CreateModelsButNoStartPost(IFenceModelCreator modelCreator, Transform cuttingFenceLineRootTransform, List<GoalArea> goalAreas)
        {
            // Draws the full line but with the start post hidden.
            CreateModelsIfNotExist(modelCreator, cuttingFenceLineRootTransform, m_Start, m_End, goalAreas, false, true);
        }

        public bool IsParent
        {
            get { return m_DependentChild.Count > 0; }
        }

        public bool IsChild
        {
            get { return m_DependentParent != null; }
        }

        /// <summary>
        /// Also true for uncuttable or too-short lines, which never get models.
        /// </summary>
        public bool NeedsRedrawing
        {
            get { return m_Models.Count == 0; }
        }

        public bool Uncuttable
        {
            get { return m_Uncuttable; }
        }

        /// <summary>
        /// Replaces the endpoints only; any existing models stay until something removes them.
        /// </summary>
        public void Extend(Vec2 startExtent, Vec2 endExtent)
        {
            m_Start = startExtent;
            m_End = endExtent;
        }

        public void SetParent(FenceLine parent)
        {
            m_DependentParent = parent;
        }

        /// <summary>
        /// A child in a goal area pulls a parent that is not in goal into goal. This also drops the
        /// parent's models, and those of its own parent, so they are redrawn with in-goal posts.
        /// </summary>
        public void AddChild(FenceLine child, IFenceModelCreator modelCreator)
        {
            if (child.IsInGoal && IsInGoal == false)
            {
                SetInGoal(modelCreator);
            }
            m_DependentChild.Add(child);
        }

        /// <summary>
        /// Disposing first also clears the parent's and siblings' models; the collision line is
        /// rebuilt from the new endpoints on next access.
        /// </summary>
        public void Adjust(Vec2 start, Vec2 end, IFenceModelCreator modelCreator)
        {
            // Remove model;
            if (!NeedsRedrawing)
            {
                Dispose(modelCreator);
            }

            m_Start = start;
            m_End = end;

            m_CollisionLine = null;
        }

        public CollisionLine CollisionLine
        {
            get
            {
                if (m_CollisionLine == null)
                {
                    m_CollisionLine = CollisionLine.Create(m_Start, m_End);
                }
                return m_CollisionLine;
            }
        }

        public bool PrevLineIsUncuttable
        {
            get { return m_PrevLineIsUncuttable; }
        }

        public bool IsInGoal
        {
            get { return m_IsInGoal; }
        }

        public bool PreviousIsInGoal
        {
            get { return m_PreviousIsInGoal; }
        }

        /// <summary>
        /// Removes models even if the line was already in goal, and passes the removal up to the
        /// parent.
        /// </summary>
        public void SetInGoal(IFenceModelCreator modelCreator)
        {
            m_IsInGoal = true;
            RemoveModelsAndParentModels(modelCreator);
        }

        public void SetNotInGoal(IFenceModelCreator modelCreator)
        {
            m_IsInGoal = false;
            RemoveModelsAndParentModels(modelCreator);
        }

        /// <summary>
        /// Acts only on a change and removes only this line's models, not the parent's, because the
        /// flag only chooses the start post variant.
        /// </summary>
        public void SetPreviousInGoal(IFenceModelCreator modelCreator, bool isTrue)
        {
            if (m_PreviousIsInGoal != isTrue)
            {
                if (m_Models.Count > 0)
                {
                    RemoveModels(modelCreator);
                }
                m_PreviousIsInGoal = isTrue;
            }

        }

        public FenceLine Parent
        {
            get { return m_DependentParent; }
        }
    }
}
