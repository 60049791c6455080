/*
 * Represents one closed fenced polygon: its vertex list, one fence line per edge, and the moving
 * objects and anchors inside it. Cut splits the polygon along a cut segment. It finds a pair of
 * crossed edges, rebuilds this area's points and lines around two new posts, and moves any
 * contents of the cut-off piece into a new FencedArea, recursing on both pieces when more than two
 * edges were crossed. Each step, UpdatePhysics advances the moving objects and resolves their hits
 * against fences, each other, bumpers and the cutter lines. TidyUp splits fence lines where they
 * cross goal boundaries and sets their in-goal state. The area state runs Normal, AlmostComplete
 * and Complete, and Complete stops both cutting and physics.
 */
using System.Collections.Generic;
using Assets.Scripts.Level.Game.TouchableTypes;
using Assets.Scripts.Level.Unity;
using Assets.Scripts.SimpleCollision;
using Box2DX.Common;
using Vec2 = Box2DX.Common.Vec2;

namespace Assets.Scripts.Level.Game
{
    public class FencedArea
    {
        private const float MIN_FENCE_LENGTH_SQUARED = 4f;
        /// <summary>
        /// Depth limit for CutRecursive. Levels 0 through 20 run, and a call at level 21 returns at
        /// once.
        /// </summary>
        private const int MAX_CUT_RECURSION = 20;
        private const float SECONDS_FOR_ALMOST_COMPLETE_LOOP = 0.75f;
        private const float MIN_X = -1000f;
        private const float MAX_X = 1000f;
        
        /// <summary>
        /// Shared by all areas. Each potential-count traversal takes the next value, so areas
        /// already visited in that traversal can be recognised.
        /// </summary>
        private static int m_GetMovingObjectCountRecursiveId = 1;

        /// <summary>
        /// Kept by BuildLines, CutRecursive and TidyUp: there is one fence line per point, and the
        /// line at index i runs from point i to point i+1, wrapping to point 0 after the last.
        /// </summary>
        private readonly List<FenceLine> m_FenceLines = new List<FenceLine>();
        private readonly List<MovingObject> m_MovingObjects = new List<MovingObject>();
        private readonly List<Anchor> m_Anchors = new List<Anchor>();
        private readonly List<Vec2> m_Points;
        /// <summary>
        /// Stays null until RefreshAfterCut first computes the polygon area. Until then, AddMoving
        /// does not recalculate speeds.
        /// </summary>
        private float? m_Area;
        private AreaStateEnum m_AreaState = AreaStateEnum.Normal;
        /// <summary>
        /// Keyed by edge index as given at construction. The dictionary is stored by reference, not
        /// copied, and CutRecursive later looks up edge indices in it as they were before points
        /// were removed.
        /// </summary>
        private readonly Dictionary<int, bool> m_UncuttableLines;
        /// <summary>
        /// Id of the last count traversal that reached this area, compared in
        /// GetMovingObjectCountRecursiveConcrete.
        /// </summary>
        private int m_LastGetMovingObjectCountRecursiveId;
        


        /// <summary>
        /// Builds a new point list from the sequence, so later edits to m_Points leave the caller's
        /// collection alone, then creates one fence line per edge.
        /// </summary>
        public FencedArea(IEnumerable<Vec2> points, Dictionary<int, bool> uncuttableLines, IFencedLevel fencedLevel)
        {
            m_Points = new List<Vec2>();
            foreach (var p in points)
            {
                m_Points.Add(new Vec2(p.X, p.Y));
            }
            
            m_UncuttableLines = uncuttableLines;
            BuildLines(fencedLevel, uncuttableLines);
        }

        /// <summary>
        /// Disposes the current fence lines through the model creator before adopting the given
        /// ones. The points are copied into the existing list, while the given line objects are
        /// taken over as they are, not rebuilt.
        /// </summary>
        private void ReplacePoints(IEnumerable<Vec2> points, IEnumerable<FenceLine> lines, IFenceModelCreator modelCreator)
        {
            m_Points.Clear();
            m_Points.AddRange(points);
            foreach (var line in m_FenceLines)
            {
                line.Dispose(modelCreator);
            }
            m_FenceLines.Clear();
            m_FenceLines.AddRange(lines);
        }

        private void BuildLines(IFencedLevel fencedLevel, Dictionary<int, bool> uncuttableLines)
        {
            for (var i = 0; i < GetNumLines(); i++)
            {
                var prevIndex = i - 1;
                if (prevIndex < 0)
                    prevIndex += GetNumLines();
                
                var line = GetLine(i);
                var fenceline = new FenceLine(line.Start, line.End, fencedLevel, 
                                              uncuttableLines.ContainsKey(i),
                                              uncuttableLines.ContainsKey(prevIndex));
                m_FenceLines.Add(fenceline);
            }
        }

        /// <summary>
        /// Speeds depend on the area size, so they are only recalculated once RefreshAfterCut has
        /// stored an area.
        /// </summary>
        public void AddMoving(MovingObject moving)
        {
            m_MovingObjects.Add(moving);
            if (m_Area.HasValue)
            {
                moving.RecalculateMinMaxSpeeds(m_Area.Value);
            }
        }

        public void RemoveMoving(MovingObject moving)
        {
            m_MovingObjects.Remove(moving);
        }

        public List<Vec2> Points
        {
            get { return m_Points; }
        }

        public List<MovingObject> MovingObjects
        {
            get { return m_MovingObjects; }
        }

        /// <summary>
        /// Returns the new areas split off by this cut, which is empty when the area is Complete or
        /// nothing was split; this area keeps the remaining part. hasBeenCut is set to true by any
        /// split and is never reset here, and newPosts receives the two crossing points of each
        /// split. An AlmostComplete area drops back to Normal once hasBeenCut is true, whether it
        /// was set by this call or on entry.
        /// </summary>
        public List<FencedArea> Cut(Vec2 start, Vec2 end, Vec2 infiniteStart, 
                      ref bool hasBeenCut, IFenceModelCreator modelCreator, 
                      IFencedLevel fencedLevel, List<Vec2> newPosts)
        {
            var result = new List<FencedArea>();
            if (m_AreaState == AreaStateEnum.Complete)
                return result;
            
            CutRecursive(start, end, infiniteStart, result, ref hasBeenCut, modelCreator, fencedLevel, 0, newPosts);

            if (IsAlmostComplete)
            {
                if (hasBeenCut)
                {
                    ClearAlmostCompleteState();
                }
            }
            return result;
        }

        /// <summary>
        /// First collects every cuttable edge the segment crosses, then picks the first pair of
        /// crossings that forms a chord through the interior. Both crossed edges and the vertices
        /// between them are replaced by two new posts. The region those vertices enclosed becomes a
        /// new area holding whatever lies inside it. With more than two crossings, both pieces are
        /// cut again one level deeper.
        /// </summary>
        private void CutRecursive(Vec2 lineStart, Vec2 lineEnd, Vec2 infiniteLineStart, 
                                  List<FencedArea> result, ref bool hasBeenCut, IFenceModelCreator modelCreator,
                                  IFencedLevel fencedLevel, int recursionLevel, List<Vec2> newPosts)
        {
            if (recursionLevel > MAX_CUT_RECURSION)
                return;
            
            var intersectFromIndex = -1;
            var intersectToIndex = -1;
            // These starting values are only read after cutFinished is set, and setting it
            // overwrites them.
            var newPoint1 = new Vec2(69, 69);
            var newPoint2 = new Vec2(69, 69);
            var cutFinished = false;
            
            var intersectedLines = new List<LineIndices>();
            // The edge scanned at step i runs from point i-1 to point i, or from the last point to
            // point 0 when i is 0, so it is fence line i-1. Uncuttable lines are never crossing
            // candidates.
            for (var i = 0; i < m_Points.Count; i++)
            {
                var fromIndex = i - 1;
                var toIndex = i;
                if (fromIndex < 0)
                    fromIndex = m_Points.Count - 1;
                
                Vec2 newPoint;
                if (!m_FenceLines[fromIndex].Uncuttable && 
                    MyCollision.LinesIntersect(lineStart, lineEnd, m_Points[fromIndex], m_Points[toIndex], out newPoint))
                {
                    // When the crossing lands on the edge's end vertex and the cut runs parallel
                    // to the following edge, this crossing is dropped. That stops a cut sliding
                    // along an edge from registering at the vertex where it joins it.
                    if (newPoint.EqualWithTolerance(m_Points[toIndex], MyCollision.EPSILON))
                    {
                        var nextFromIndex = (fromIndex + 1) % m_Points.Count;
                        var nextToIndex = (nextFromIndex + 1) % m_Points.Count;
                        
                        if (MyCollision.LinesParallel(lineStart, lineEnd, m_Points[nextFromIndex], m_Points[nextToIndex]))
                            continue;
                    }
                    // Records on which side of this edge the reference point infiniteLineStart
                    // lies, and ValidCut later pairs edges by these sides.
                    var dir = MyCollision.DirectionPointToLine(m_Points[fromIndex], 
                                  m_Points[toIndex],
                                  infiniteLineStart);
                    intersectedLines.Add(new LineIndices(fromIndex, toIndex, newPoint, dir));
                }
            }

            // Pairs are tried in list order, and the first one that passes ends both loops. A pair
            // qualifies when ValidCut accepts its sides, the midpoint of the two crossings lies
            // inside the polygon, and the segment between the crossings meets none of the other
            // crossed edges.
            for (var i1 = 0; i1 < intersectedLines.Count && !cutFinished; i1++)
            {
                for (var i2 = i1 + 1; i2 < intersectedLines.Count && !cutFinished; i2++)
                {
                    if (LineIndices.ValidCut(intersectedLines[i1].Direction, intersectedLines[i2].Direction))
                    {
                        var pointToPointLine = intersectedLines[i2].Intersection - intersectedLines[i1].Intersection;
                        pointToPointLine *= 0.5f;
                        var testPos = intersectedLines[i1].Intersection + pointToPointLine;
                        if (ContainsPoint(testPos) && !IntersectsAnyLinesExcludingEndToEnd(intersectedLines[i1].Intersection, intersectedLines[i2].Intersection, i1, i2, intersectedLines))
                        {
                            cutFinished = true;
                            newPoint1 = intersectedLines[i1].Intersection;
                            newPoint2 = intersectedLines[i2].Intersection;
                            intersectFromIndex = intersectedLines[i1].IntersectIndex;
                            intersectToIndex = intersectedLines[i2].IntersectIndex;
                        }
                    }
                }
            }

            if (cutFinished)
            {
                newPosts.Add(newPoint1); newPosts.Add(newPoint2);
                
                hasBeenCut = true;
                var insidePoints = new List<Vec2>();
                var insideFenceLineUncuttable = new Dictionary<int, bool>();
                // Crossings are recorded in scan order, so intersectFromIndex is always below
                // intersectToIndex. The inside polygon is the vertices from intersectFromIndex up
                // to the start of the second crossed edge, then the two posts in reverse order.
                // Example: 6 points crossed on edges 1->2 and 4->5 give indices 2 and 5 and the
                // polygon P2, P3, P4, newPoint2, newPoint1. Uncuttable flags follow each vertex to
                // its new position.
                for (var i = intersectFromIndex; i < intersectToIndex; i++)
                {
                    insidePoints.Add(m_Points[i]);
                    if (m_FenceLines[i].Uncuttable)
                        insideFenceLineUncuttable.Add(insidePoints.Count - 1, true);
                }
                insidePoints.Add(newPoint2);
                insidePoints.Add(newPoint1);
                var intersectLength = intersectToIndex - intersectFromIndex;
                for (var i = intersectFromIndex - 1; i < intersectFromIndex + intersectLength; i++)
                {
                    var index = i;
                    if (index < 0)
                        index += m_FenceLines.Count;
                    m_FenceLines[index].Dispose(modelCreator);
                }
                // startingCount keeps the count from before removal, for wrapping the uncuttable
                // lookup below.
                var startingCount = m_Points.Count;
                // Removing the inside vertices and their lines leaves the first crossed line still
                // in the list, just before intersectFromIndex, and it is removed next. In the
                // example the points become P0, P1, P5 and the lines L0, L1, L5, then L1 is
                // removed, leaving L0 and L5.
                m_Points.RemoveRange(intersectFromIndex, intersectLength);
                m_FenceLines.RemoveRange(intersectFromIndex, intersectLength);
                
                
                var toRemoveIndex = intersectFromIndex - 1; 
                if (toRemoveIndex < 0)
                {
                    toRemoveIndex += m_FenceLines.Count;
                }
                m_FenceLines.RemoveAt(toRemoveIndex);

                // When the insert position equals the end of the list, the posts are appended and
                // the three new lines added after the last one, with the final line closing back
                // to point 0.
                if (m_Points.Count == intersectFromIndex)
                {
                    var prevInsert = m_Points[m_Points.Count - 1];
                    var nextInsert = m_Points[0];
                    m_Points.Add(newPoint1);
                    m_Points.Add(newPoint2);
                    m_FenceLines.Add(new FenceLine(prevInsert, newPoint1, fencedLevel, 
                        false, m_UncuttableLines.ContainsKey(intersectFromIndex - 2)));
                    m_FenceLines.Add(new FenceLine(newPoint1, newPoint2, fencedLevel, false, false));
                    m_FenceLines.Add(new FenceLine(newPoint2, nextInsert, fencedLevel, false, false));
                }
                else
                {
                    // oldPoint1 and oldPoint2 are the vertices on either side of the gap, read
                    // before the posts go in. GetPointWithWrap handles intersectFromIndex 0, where
                    // the gap starts at the last remaining vertex. In the example these are P1 and
                    // P5, so the points become P0, P1, newPoint1, newPoint2, P5 and the lines
                    // become L0, P1->newPoint1, newPoint1->newPoint2, newPoint2->P5, L5.
                    var oldPoint1 = GetPointWithWrap(intersectFromIndex - 1);
                    //index 2 away from the end index - 1 so its over wrapped.
                    var uncuttableEndTestIndex = intersectFromIndex - 2; 
                    if (uncuttableEndTestIndex < 0)
                    {
                        uncuttableEndTestIndex += startingCount;
                    }

                    var oldPoint2 = GetPointWithWrap(intersectFromIndex);
                    m_Points.InsertRange(intersectFromIndex, new []{newPoint1, newPoint2});
                    var fenceToInsertIndexStart = intersectFromIndex - 1;
                    var fenceToInsert1 = new FenceLine(oldPoint1, newPoint1, fencedLevel, false,
                                                       m_UncuttableLines.ContainsKey(uncuttableEndTestIndex));
                    // With intersectFromIndex 0, the line into newPoint1 leaves from the last
                    // vertex, so it goes at the end of the line list. That keeps line i starting
                    // at point i once the other two lines are inserted at the front.
                    if (fenceToInsertIndexStart < 0)
                    {
                        m_FenceLines.Add(fenceToInsert1);
                    }
                    else
                    {
                        m_FenceLines.Insert(fenceToInsertIndexStart, fenceToInsert1);
                    }
                    m_FenceLines.InsertRange(intersectFromIndex, new []
                    {
                       new FenceLine(newPoint1, newPoint2, fencedLevel, false, false), 
                       new FenceLine(newPoint2, oldPoint2, fencedLevel, false, false)
                    });    
                }

                // The cut-off piece takes each moving object and anchor whose position it
                // contains. They are removed from this area in a second loop, because a list
                // cannot change while it is being enumerated.
                var insideFence = new FencedArea(insidePoints, insideFenceLineUncuttable, fencedLevel);
                var movingsToRemove = new List<MovingObject>();
                foreach (var moving in m_MovingObjects)
                {
                    if (insideFence.ContainsPoint(moving.Position))
                    {
                        insideFence.AddMoving(moving);
                        movingsToRemove.Add(moving);
                    }
                }

                foreach (var moving in movingsToRemove)
                {
                    m_MovingObjects.Remove(moving);
                }
                
                var anchorsToRemove = new List<Anchor>();
                foreach (var anchor in m_Anchors)
                {
                    if (insideFence.ContainsPoint(anchor.Circle.Position))
                    {
                        insideFence.AddAnchor(anchor);
                        anchorsToRemove.Add(anchor);
                    }
                }

                foreach(var anchor in anchorsToRemove)
                {
                    m_Anchors.Remove(anchor);
                }
                
                // If either side is empty, no new area is produced. When this side is the empty
                // one, it disposes its own lines and takes over the piece's points, lines, movers
                // and anchors. When the piece is empty, it is dropped, so the cut just trims that
                // region off this area.
                if (insideFence.AnchorAndMovingCount == 0 || AnchorAndMovingCount == 0)
                {
                    if (AnchorAndMovingCount == 0)
                    {
                        ReplacePoints(insideFence.Points, insideFence.FenceLines, modelCreator);
                        m_MovingObjects.Clear();
                        m_MovingObjects.AddRange(insideFence.MovingObjects);
                        m_Anchors.Clear();
                        m_Anchors.AddRange(insideFence.m_Anchors);
                    }
                }
                else
                {
                    // Otherwise the piece is returned. With more than two crossings the same
                    // segment may cross the piece again, so it is cut again before its anchors are
                    // told about the area change.
                    result.Add(insideFence);
                    if (intersectedLines.Count > 2)
                    {
                        insideFence.CutRecursive(lineStart, lineEnd, infiniteLineStart, result, ref hasBeenCut, modelCreator,
                            fencedLevel, recursionLevel + 1, newPosts);
                    }
                    insideFence.RefreshAnchors();
                }

                // This area is also cut again one level deeper when more than two edges were
                // crossed. A pass that finds no valid pair ends that branch without changes.
                if (intersectedLines.Count > 2)
                {
                    CutRecursive(lineStart, lineEnd, infiniteLineStart, result, ref hasBeenCut, modelCreator,
                        fencedLevel, recursionLevel + 1, newPosts);
                }
            }
        }

        /// <summary>
        /// Tells each anchor that it now belongs to this area. CutRecursive calls it on a new piece
        /// after anchors have been moved into it.
        /// </summary>
        private void RefreshAnchors()
        {
            foreach (var anchor in m_Anchors)
            {
                anchor.AreaChanged(this);
            }
        }

        /// <summary>
        /// A count of zero marks a side with nothing in it, which CutRecursive uses to discard or
        /// replace that side.
        /// </summary>
        public int AnchorAndMovingCount
        {
            get
            {
                return m_Anchors.Count + MovingObjects.Count;
            }
        }

        /// <summary>
        /// One crossed edge found during a cut: its start and end vertex indices, the crossing
        /// point, and the side of the edge the reference point lies on.
        /// </summary>
        private class LineIndices
        {
            private readonly int m_StartIndex;
            private readonly int m_EndIndex;
            private readonly Vec2 m_Intersection;
            private readonly MyCollision.Direction m_Direction;
            
            public LineIndices(int startIndex, int endIndex, Vec2 intersection, MyCollision.Direction direction)
            {
                m_StartIndex = startIndex;
                m_EndIndex = endIndex;
                m_Intersection = intersection;
                m_Direction = direction;
            }

            public MyCollision.Direction Direction
            {
                get { return m_Direction; }
            }

            public int StartIndex
            {
                get { return m_StartIndex; }
            }

            public int EndIndex
            {
                get { return m_EndIndex; }
            }

            /// <summary>
            /// Same value as EndIndex: the vertex just after the crossing, which CutRecursive uses
            /// as the split position.
            /// </summary>
            public int IntersectIndex
            {
                get { return m_EndIndex; }
            }

            public Vec2 Intersection
            {
                get { return m_Intersection; }
            }
            
            /// <summary>
            /// Accepts a pair when either side is OnLine, or when the sides are opposite. Left with
            /// Left or Right with Right is rejected.
            /// </summary>
            public static bool ValidCut(MyCollision.Direction lhs, MyCollision.Direction rhs)
            {
                if (lhs == MyCollision.Direction.OnLine || rhs == MyCollision.Direction.OnLine)
                    return true;
                if (lhs == MyCollision.Direction.Left && rhs == MyCollision.Direction.Right)
                    return true;
                if (lhs == MyCollision.Direction.Right && rhs == MyCollision.Direction.Left)
                    return true;
                return false;
            }
        }

        public List<FenceLine> FenceLines
        {
            get { return m_FenceLines; }
        }

        public bool IsComplete
        {
            get { return m_AreaState == AreaStateEnum.Complete ; }
        }

        public bool ContainsPoint(Vec2 point)
        {
            return MyCollision.ComplexPolygonContainsPoint(point, Points);
        }

        /// <summary>
        /// Equals the point count, because the polygon is closed and every point starts one edge.
        /// </summary>
        public int GetNumLines()
        {
            return Points.Count;
        }

        public Line GetLine(int index)
        {
            var fromIndex = index;
            var toIndex = (index + 1) % Points.Count;
            return new Line(Points[fromIndex], Points[toIndex]);
        }

        /// <summary>
        /// ignoreIndex1 and ignoreIndex2 are positions in intersectedLines, not vertex indices.
        /// Only the edges in that list are tested, using this area's current points.
        /// </summary>
        private bool IntersectsAnyLinesExcludingEndToEnd(Vec2 lineStart, Vec2 lineEnd, 
            int ignoreIndex1, int ignoreIndex2, List<LineIndices> intersectedLines)
        {
            for (var i = 0; i < intersectedLines.Count; i++)
            {
                Vec2 output;
                if (i != ignoreIndex1 && i != ignoreIndex2 && 
                    MyCollision.LinesIntersect(lineStart, lineEnd, Points[intersectedLines[i].StartIndex], Points[intersectedLines[i].EndIndex], out output))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the segment against every edge of the polygon, each taken from point i-1 to point
        /// i with the same wrap as the cut scan.
        /// </summary>
        private bool IntersectsAnyLinesExcludingEndToEnd(Vec2 lineStart, Vec2 lineEnd)
        {
            for (var i = 0; i < Points.Count; i++)
            {
                var fromIndex = i - 1;
                var toIndex = i;
                if (fromIndex < 0)
                    fromIndex = Points.Count - 1;
                Vec2 output;
                if (MyCollision.LinesIntersect(lineStart, lineEnd, Points[fromIndex], Points[toIndex], out output))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds one to the counter for each moving object, with a second value of 1 when the object
        /// is dazed. Jumping objects are skipped unless includeJumping is set.
        /// </summary>
        public void GetMovingObjectCount(MovingObjectCounter count, bool includeJumping)
        {
            foreach (var movingObject in m_MovingObjects)
            {
                if (includeJumping || movingObject.State != MovingObject.MovingObjectState.Jumping)
                    count.AddToCount(movingObject.MovingObjectType, 1, movingObject.State == MovingObject.MovingObjectState.Dazed ? 1 : 0);
            }
        }

        /// <summary>
        /// Wraps by a single count only, so valid indices run from -Count to 2*Count-1. With 5
        /// points, -1 gives point 4 and 5 gives point 0.
        /// </summary>
        public Vec2 GetPointWithWrap(int index)
        {
            if (index < 0)
            {
                index += Points.Count;
            }
            else if (index > Points.Count - 1)
            {
                index -= Points.Count;
            }

            return Points[index];
        }

        /// <summary>
        /// Marks the area Complete, which makes Cut and UpdatePhysics return at once. Fence lines
        /// are told about the goal area only for GoalComplete, while every moving object is stopped
        /// with the given type.
        /// </summary>
        public void StopMovement(MovingObject.StopMovementType stopType, GoalArea goalArea, 
            IFenceModelCreator modelCreator, CollisionEffectManager effectManager)
        {
            m_AreaState = AreaStateEnum.Complete;
            foreach (var fenceLine in m_FenceLines)
            {
                if (stopType == MovingObject.StopMovementType.GoalComplete)
                {
                    fenceLine.OnInsideCompletedGoalArea(goalArea);
                }
            }
            foreach (var moving in m_MovingObjects)
            {
                moving.StopMovement(stopType, effectManager, null);
            }
        }

        public void RecheckInGoal(GoalArea goalArea)
        {
            
        }

        public bool ContainsAtLeastOnePoint(Vec2[] points)
        {
            foreach (var point in points)
            {
                if (ContainsPoint(point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the fence lines in order and updates each line's in-goal state against the goal
        /// areas, splitting lines where they cross a goal boundary. It also passes each line the
        /// state of the line before it.
        /// </summary>
        public void TidyUp(IFenceModelCreator modelCreator, List<GoalArea> goalAreas, IFencedLevel fencedLevel, bool atLeastOneGoalWasCompleted)
        {
            var pointIndex = 0;
            var prevIsInGoal = false;
            // m_Points.Count is read again on each pass, so lines inserted by a split are visited
            // in later passes.
            for (; pointIndex < m_Points.Count; pointIndex++)
            {
                var insideInGoal = false;
                var fenceline = m_FenceLines[pointIndex];
                if (m_FenceLines[pointIndex].NeedsRedrawing)
                {
                    // Only goals that are not complete are tested. A line whose two ends both lie
                    // inside such a goal is marked in-goal, and no further goals are checked.
                    foreach (var goalArea in goalAreas)
                    {
                        if (goalArea.IsComplete)
                            continue;

                        var startInside = goalArea.ContainsPoint(fenceline.Start);
                        var endInside = goalArea.ContainsPoint(fenceline.End);
                        if (startInside && endInside && !goalArea.IsComplete)
                        {
                            fenceline.SetInGoal(modelCreator);
                            insideInGoal = true;
                            break;
                        }

                        foreach (var goalLine in goalArea.ActualLines)
                        {
                            Vec2 collisionPoint;
                            if (LineLineSolvers.IsColliding(fenceline.Start, fenceline.End, goalLine.Start,
                                goalLine.End, out collisionPoint))
                            {
                                if (collisionPoint.EqualWithTolerance(fenceline.Start, MyCollision.EPSILON) ||
                                    collisionPoint.EqualWithTolerance(fenceline.End, MyCollision.EPSILON))
                                {
                                    continue;
                                }

                                // The crossing point is inserted after pointIndex, and the current
                                // line is shortened to end there. A new line from the crossing to
                                // the old end goes in at pointIndex+1, keeping line i from point i
                                // to point i+1. Example: A->B crossing a goal edge at C becomes
                                // A->C here and C->B for the next pass. Crossings at either end,
                                // within tolerance, are skipped.
                                m_Points.Insert(pointIndex + 1, collisionPoint);
                                var originalEnd = fenceline.End;
                                fenceline.Adjust(fenceline.Start, collisionPoint, modelCreator);
                                var newInGoalFenceline = new FenceLine(collisionPoint, originalEnd, fencedLevel, 
                                    fenceline.Uncuttable, fenceline.Uncuttable);
                                m_FenceLines.Insert(pointIndex + 1, newInGoalFenceline);
                                // When the shortened line starts inside the goal, it lies wholly
                                // within it, so it is marked in-goal and the search stops.
                                if (startInside && !goalArea.IsComplete)
                                {
                                    fenceline.SetInGoal(modelCreator);
                                    insideInGoal = true;
                                    break;
                                }
                            }
                        }

                        if (insideInGoal)
                        {
                            break;
                        }
                    }

                    // A line found in no incomplete goal loses any in-goal state it had before.
                    if (!insideInGoal && fenceline.IsInGoal)
                    {
                        fenceline.SetNotInGoal(modelCreator);
                    }
                }
                else
                {
                    // Lines that need no redraw keep their state. The exception is after a goal
                    // has completed: a line almost contained by a completed goal leaves the
                    // in-goal state.
                    if (atLeastOneGoalWasCompleted && fenceline.IsInGoal)
                    {
                        foreach (var goal in goalAreas)
                        {
                            if (goal.IsComplete && goal.ContainsPointAlmost(fenceline.Start) && goal.ContainsPointAlmost(fenceline.End))
                            {
                                fenceline.SetNotInGoal(modelCreator);
                                break;
                            }
                        }
                    }
                    insideInGoal = fenceline.IsInGoal;
                }

                // Lines not in a goal are told whether the line before them is, and prevIsInGoal
                // carries that forward.
                if (!insideInGoal)
                {
                    fenceline.SetPreviousInGoal(modelCreator, prevIsInGoal);
                }
                prevIsInGoal = insideInGoal;
            }
            m_FenceLines[0].SetPreviousInGoal(modelCreator, prevIsInGoal);
        }

        /// <summary>
        /// Disposes the lines and moving objects, and detaches each anchor by reporting a null
        /// area.
        /// </summary>
        public void Dispose(IFenceModelCreator modelCreator)
        {
            foreach (var fence in m_FenceLines)
            {
                fence.Dispose(modelCreator);
            }
            foreach (var moving in m_MovingObjects)
            {
                moving.Dispose();
            } 
            foreach(var anchor in m_Anchors)
            {
                anchor.AreaChanged(null);
            }
        }

        /// <summary>
        /// Runs three passes over the moving objects in a fixed order. The first advances each
        /// object and tests it against the fences, the second tests each pair of objects, and the
        /// third tests bumpers and the cutter and then commits the step. Nothing runs once the area
        /// is Complete.
        /// </summary>
        public void UpdatePhysics(float timestep, CollisionLine[] cutterLines, int cutterLineCount,
                                  List<MovingObject> movingObjectsTouchedByCutter, 
                                  List<StaticColliderCircle> staticColliderCircle,
                                  List<StaticColliderRectangle> staticColliderRectangle)
        {
            if (m_AreaState == AreaStateEnum.Complete)
                return;

            foreach (var movingObject in m_MovingObjects)
            {
                movingObject.PhysicsUpdate(timestep);
                // Static or non-collidable objects skip the fence test. A fence hit is recorded at
                // the object's current position.
                if (!movingObject.IsStatic && movingObject.IsCollidable)
                {
                    foreach (var fence in m_FenceLines)
                    {
                        var result = EdgeCircleSolvers.Collide(fence.CollisionLine, movingObject.PhysicsData);
                        if (result)
                        {
                            movingObject.SetLastHit(MovingCollisionTypeEnum.Fence, movingObject.Position);
                        }
                    }
                }
            }

            // Each unordered pair is tested once, with j greater than i. The first object gets the
            // Lhs hit type and the second the Rhs type, both at the returned contact position.
            for (var i = 0; i < m_MovingObjects.Count; i++)
            {
                for (var j = i + 1; j < m_MovingObjects.Count; j++)
                {
                    if (!m_MovingObjects[i].IsCollidable || !m_MovingObjects[j].IsCollidable)
                    {
                        continue;
                    }
                    Vec2 position;
                    var result = CircleCircleSolvers.Collide(m_MovingObjects[i].PhysicsData,
                                                             m_MovingObjects[j].PhysicsData,
                                                             out position, false);
                    if (result)
                    {
                        m_MovingObjects[i].SetLastHit(MovingCollisionTypeEnum.OtherMovingLhs, position);
                        m_MovingObjects[j].SetLastHit(MovingCollisionTypeEnum.OtherMovingRhs, position);
                    }
                }
            }

            foreach (var movingObject in m_MovingObjects)
            {
                // Circle and rectangle bumpers are notified of the hit, and the object records a
                // bumper hit, at the contact point for circles and at its own position for
                // rectangles.
                if (!movingObject.IsStatic && movingObject.IsCollidable)
                {
                    foreach (var bumper in staticColliderCircle)
                    {
                        Vec2 pos;
                        var result = CircleCircleSolvers.Collide(movingObject.PhysicsData, bumper.Circle, out pos, true);
                        if (result)
                        {
                            bumper.OnHitByAnimal();
                            movingObject.SetLastHit(MovingCollisionTypeEnum.Bumper, pos);
                        }
                    }
                    foreach (var bumper in staticColliderRectangle)
                    {
                        var result = EdgeCircleSolvers.Collide(bumper.Lines, movingObject.PhysicsData);
                        if (result)
                        {
                            bumper.OnHitByAnimal();
                            movingObject.SetLastHit(MovingCollisionTypeEnum.Bumper, movingObject.Position);
                        }
                    }
                }



                // A collidable object counts as touched by the cutter if it touches any of the
                // first cutterLineCount lines. When there are at least three lines, it also counts
                // if its new position lies inside the convex polygon they form. Each object is
                // added at most once per call.
                if (movingObject.IsCollidable)
                {
                    var isContained = false;
                    for (var i = 0; i < cutterLineCount && !isContained; i++)
                    {
                        if (EdgeCircleSolvers.IsColliding(cutterLines[i], movingObject.PhysicsData))
                        {
                            isContained = true;
                            movingObjectsTouchedByCutter.Add(movingObject);
                            break;
                        }
                    }
                    if (!isContained && cutterLineCount > 2 && CollisionLine.IsPointInConvexPolygon(movingObject.PhysicsData.NewPosition, cutterLines, cutterLineCount))
                    {
                        isContained = true;
                        movingObjectsTouchedByCutter.Add(movingObject);
                    }
                }
                // The commit comes last for every object, after all collision passes have used its
                // PhysicsData for this step.
                movingObject.PhysicsData.CommitUpdate();
            }
        }

        /// <summary>
        /// True when any given point lies inside this area, or when any edge of the given polygon,
        /// closed by pairing the last point with the first, crosses a fence line.
        /// </summary>
        public bool Overlaps(List<Vec2> points)
        {
            foreach (var point in points)
            {
                if (ContainsPoint(point))
                    return true;
            }
            foreach (var fenceline in m_FenceLines)
            {
                for (var i = 0; i < points.Count; i++)
                {
                    var p1 = points[i];
                    var i2 = (i + 1) % points.Count;
                    var p2 = points[i2];
                    if (LineLineSolvers.IsColliding(fenceline.Start, fenceline.End, p1, p2))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Array form of the list overload above, with the same two tests.
        /// </summary>
        public bool Overlaps(Vec2[] points)
        {
            foreach (var point in points)
            {
                if (ContainsPoint(point))
                    return true;
            }
            foreach (var fenceline in m_FenceLines)
            {
                for (var i = 0; i < points.Length; i++)
                {
                    var p1 = points[i];
                    var i2 = (i + 1) % points.Length;
                    var p2 = points[i2];
                    if (LineLineSolvers.IsColliding(fenceline.Start, fenceline.End, p1, p2))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first moving object that EdgeCircleSolvers.Collide reports against
        /// the line.
        /// </summary>
        public bool AreAnyMovingTouchingLine(CollisionLine collisionLine)
        {
            foreach (var moving in m_MovingObjects)
            {
                if (EdgeCircleSolvers.Collide(collisionLine, moving.PhysicsData))
                {
                    return true;
                }
            }
            return false;
        }

        public void Shake()
        {
            foreach (var moving in m_MovingObjects)
            {
                moving.Shake();
            }
        }

        /// <summary>
        /// Checks the circle against every fence line and stops at the first contact.
        /// </summary>
        public bool IsTouchingFence(MovingCircle circle)
        {
            foreach (var fenceLine in m_FenceLines)
            {
                if (EdgeCircleSolvers.IsColliding(fenceLine.CollisionLine, circle))
                    return true;
            }
            return false;
        }

        public void RemoveAnchor(Anchor anchor)
        {
            m_Anchors.Remove(anchor);
        }

        public void AddAnchor(Anchor anchor)
        {
            m_Anchors.Add(anchor);
        }

        /// <summary>
        /// Counts the movers in this area and in areas reachable through anchors' linked areas,
        /// jumping ones included. Each call takes a new id from the static counter, and an area
        /// already stamped with that id is skipped. So an area reached through several anchors, or
        /// through a cycle, is counted once.
        /// </summary>
        public void GetMovingObjectPotentialCount(MovingObjectCounter count)
        {
            GetMovingObjectCountRecursiveConcrete(count, m_GetMovingObjectCountRecursiveId++, true);
        }

        private void GetMovingObjectCountRecursiveConcrete(MovingObjectCounter count, int id, bool includeJumping)
        {
            if (id == m_LastGetMovingObjectCountRecursiveId)
                return;
            
            m_LastGetMovingObjectCountRecursiveId = id;
            GetMovingObjectCount(count, includeJumping);

            foreach (var anchor in m_Anchors)
            {
                if (anchor.LinkedArea != null)
                    anchor.LinkedArea.GetMovingObjectCountRecursiveConcrete(count, id, includeJumping);
            }
        }

        /// <summary>
        /// Returns at once when the area is already AlmostComplete, otherwise sets AlmostComplete
        /// from either Normal or Complete. A later Cut that splits something resets the state to
        /// Normal.
        /// </summary>
        public void SetAlmostComplete(GoalArea goalArea)
        {
            if (m_AreaState == AreaStateEnum.AlmostComplete)
                return;
            
            ClearAlmostCompleteState();
            m_AreaState = AreaStateEnum.AlmostComplete;
        }

        public bool IsAlmostComplete
        {
            get { return m_AreaState == AreaStateEnum.AlmostComplete; }
        }

        private void ClearAlmostCompleteState()
        {
            m_AreaState = AreaStateEnum.Normal;
        }

        /// <summary>
        /// Computes the area from the current points and passes it to every mover. Cut does not
        /// update m_Area, so this is what applies a new size, and after the first call AddMoving
        /// also uses it for movers added later.
        /// </summary>
        public void RefreshAfterCut()
        {
            m_Area = MyMath.ConcavePolygonUtils.CalculateArea(m_Points);
            foreach (var movingObject in m_MovingObjects)
            {
                movingObject.RecalculateMinMaxSpeeds(m_Area.Value);
            }
        }

        /// <summary>
        /// Complete blocks Cut and UpdatePhysics, and AlmostComplete is cleared by a cut that
        /// splits the area.
        /// </summary>
        private enum AreaStateEnum
        {
            Normal,
            AlmostComplete,
            Complete
        }
    }
}
