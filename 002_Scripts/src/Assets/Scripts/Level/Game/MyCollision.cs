/*
 * 2D geometry helpers on Box2DX Vec2: side-of-line tests from the sign of a cross product, segment
 * intersection in parametric form, a convex containment test and a ray-crossing containment test
 * for general polygons. For a line b to c and a point a, the side tests and the convex test share
 * the determinant det = (c-b) × (a-b), which is positive when a lies to the left in a y-up frame.
 * Only IsPointToRightOfLine needs an instance.
 */
using System.Collections.Generic;
using Assets.Scripts.Box2D.Common;
using Box2DX.Common;
using UnityEngine;
using Line = Assets.Scripts.Level.Game.Line;
using Math = Box2DX.Common.Math;

namespace Assets.Scripts.Level.Game
{
    public class MyCollision
    {
        /// <summary>
        /// Absolute tolerance on determinants and intersection parameters. It is not scaled by
        /// segment length, so longer lines get relatively tighter tests.
        /// </summary>
        public const float EPSILON = 0.00001f;

        public MyCollision() { }

        public enum Direction
        {
            Right,
            Left,
            OnLine
        }

        /// <summary>
        /// Returns true for det &lt;= 0, so a point exactly on the line counts as right.
        /// </summary>
        public bool IsPointToRightOfLine(Vec2 lineStart, Vec2 lineEnd, Vec2 point)
        {
            Vec2 a = point;
            Vec2 b = lineStart;
            Vec2 c = lineEnd;
            float det = (c.X - b.X) * (a.Y - b.Y) - (c.Y - b.Y) * (a.X - b.X);
            if (det > 0)
                return false;
            return true;
        }

        /// <summary>
        /// Tests collinearity with the infinite line only; pair it with
        /// CheckPointOnLineIsWithinLine to restrict the test to the segment.
        /// </summary>
        public static bool IsPointOnLine(Vec2 lineStart, Vec2 lineEnd, Vec2 point, float tolerance = EPSILON)
        {
            Vec2 a = point;
            Vec2 b = lineStart;
            Vec2 c = lineEnd;
            float det = (c.X - b.X) * (a.Y - b.Y) - (c.Y - b.Y) * (a.X - b.X);
            if (Math.Abs(det) < tolerance)
                return true;
            return false;
        }

        /// <summary>
        /// Example: line (0,0)-(1,0) and point (0,1) give det = 1*1 - 0*0 = 1, so Left; point
        /// (0,-1) gives -1, so Right.
        /// </summary>
        public static Direction DirectionPointToLine(Vec2 lineStart, Vec2 lineEnd, Vec2 point)
        {
            Vec2 a = point;
            Vec2 b = lineStart;
            Vec2 c = lineEnd;
            float det = (c.X - b.X) * (a.Y - b.Y) - (c.Y - b.Y) * (a.X - b.X);

            if (Math.Abs(det) < EPSILON)
                return Direction.OnLine;

            if (det < 0)
                return Direction.Right;

            return Direction.Left;
        }

        /// <summary>
        /// Inclusive bounding-box check on each axis, whatever the line's direction. It does not
        /// test collinearity, so the point must already be on the line.
        /// </summary>
        public static bool CheckPointOnLineIsWithinLine(Vec2 lineStart, Vec2 lineEnd, Vec2 point)
        {
            if (lineStart.X < lineEnd.X)
            {
                if ((point.X < lineStart.X) || (point.X > lineEnd.X))
                    return false;
            }
            else
            {
                if ((point.X > lineStart.X) || (point.X < lineEnd.X))
                    return false;
            }
            if (lineStart.Y < lineEnd.Y)
            {
                if ((point.Y < lineStart.Y) || (point.Y > lineEnd.Y))
                    return false;
            }
            else
            {
                if ((point.Y > lineStart.Y) || (point.Y < lineEnd.Y))
                    return false;
            }

            return true;
        }

        public static bool LinesIntersect(Line line1, Line line2, out Vec2 intersection)
        {
            return LinesIntersect(line1.Start, line1.End, line2.Start, line2.End, out intersection);
        }

        /// <summary>
        /// ua is the crossing's position along line1 and ub its position along line2; both run 0 to
        /// 1 within the segments, with EPSILON slack at the ends so touching endpoints count.
        /// Parallel or collinear segments (denominator near zero) return false with (0,0). Example:
        /// (0,0)-(2,0) and (1,-1)-(1,1) give denominator 4, ua and ub both 0.5, crossing (1,0).
        /// </summary>
        public static bool LinesIntersect(Vec2 line1Start, Vec2 line1End, Vec2 line2Start, Vec2 line2End, out Vec2 intersection)
        {
            float denominator = (line2End.Y - line2Start.Y) * (line1End.X - line1Start.X) - (line2End.X - line2Start.X) * (line1End.Y - line1Start.Y);
            float uaNumerator = (line2End.X - line2Start.X) * (line1Start.Y - line2Start.Y) - (line2End.Y - line2Start.Y) * (line1Start.X - line2Start.X);
            float ubNumerator = (line1End.X - line1Start.X) * (line1Start.Y - line2Start.Y) - (line1End.Y - line1Start.Y) * (line1Start.X - line2Start.X);

            if (Math.Abs(denominator) < EPSILON)
            {
                intersection.X = 0;
                intersection.Y = 0;
                return false;
            }
            float ua = uaNumerator / denominator;
            float ub = ubNumerator / denominator;

            if (ua < -EPSILON || ua > 1 + EPSILON || ub < -EPSILON || ub > 1 + EPSILON)
            {
                intersection.X = 0;
                intersection.Y = 0;
                return false;
            }

            intersection.X = line1Start.X + (ua * (line1End.X - line1Start.X));
            intersection.Y = line1Start.Y + (ua * (line1End.Y - line1Start.Y));

            return true;
        }

        /// <summary>
        /// Walks each edge from the previous vertex to the current one, starting with the closing
        /// edge from the last vertex to vertex 0, and rejects the point as soon as it lies to the
        /// right of an edge. Points on an edge count as inside, and an empty array returns true.
        /// The polygon must be convex and wound counter-clockwise in a y-up frame. Example: square
        /// (0,0),(1,0),(1,1),(0,1) and point (0.5,0.5): every edge gives det 0.5, so true.
        /// </summary>
        public static bool SimpleConvexPolyContainsPoint(Vec2 point, Vec2[] points)
        {
            for (int i = 0; i < points.Length; ++i)
            {
                int prev = i - 1;
                int next = i;
                if (prev < 0)
                    prev = points.Length - 1;
                Vec2 a = point, lineStart = points[prev], lineEnd = points[next];
                float det = (lineEnd.X - lineStart.X) * (a.Y - lineStart.Y) - (lineEnd.Y - lineStart.Y) * (a.X - lineStart.X);
                if (det < 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True when the point is left of or on start-end, the same side
        /// SimpleConvexPolyContainsPoint treats as inside.
        /// </summary>
        public static bool OutsideLine(Vec2 point, Vec2 start, Vec2 end)
        {
            Vec2 a = point;
            Vec2 b = start;
            Vec2 c = end;
            float det = (c.X - b.X) * (a.Y - b.Y) - (c.Y - b.Y) * (a.X - b.X);
            if (det < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Same test as the array overload, for lists.
        /// </summary>
        public static bool SimpleConvexPolyContainsPoint(Vec2 point, List<Vec2> points)
        {
            for (int i = 0; i < points.Count; ++i)
            {
                int prev = i - 1;
                int next = i;
                if (prev < 0)
                    prev = points.Count - 1;
                Vec2 a = point, lineStart = points[prev], lineEnd = points[next];
                float det = (lineEnd.X - lineStart.X) * (a.Y - lineStart.Y) - (lineEnd.Y - lineStart.Y) * (a.X - lineStart.X);
                if (det < 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Strict comparison: a difference exactly equal to epsilon is not equal.
        /// </summary>
        public static bool EqualWithTolerance(float lhs, float rhs, float epsilon)
        {
            if (Math.Abs(lhs - rhs) < epsilon)
                return true;
            return false;
        }

        /// <summary>
        /// Even-odd test along a horizontal ray from x = -1000 to 1000 at the point's height,
        /// counting crossings left and right of the point separately. It returns true only if both
        /// counts are odd, so the polygon must lie between those x bounds. Points on the boundary
        /// return false. Example: square (0,0),(2,0),(2,2),(0,2) and point (1,1): the horizontal
        /// edges are parallel to the ray, the right edge crosses at (2,1) and the left edge at
        /// (0,1), one crossing each side, so true.
        /// </summary>
        public static bool ComplexPolygonContainsPoint(Vec2 point, List<Vec2> polygon)
        {
            Vec2 ray1 = new Vec2(-1000, point.Y);
            Vec2 ray2 = new Vec2(1000, point.Y);
            int countLeft = 0;
            int countRight = 0;

            List<IntegerPair> pairs = new List<IntegerPair>();

            int start = 0;
            // Starting the walk at a vertex off the ray's height keeps a run of on-ray vertices
            // from being split across the end of the loop.
            while (EqualWithTolerance(polygon[start].Y, point.Y, 0.001f))
            {
                start++;
                if (start >= polygon.Count - 1) // than the point is outside the polygon, it's on one of the lines.
                    return false;
            }

            int i = 0;
            bool inBracket = false;
            int index = start;
            int start_of_bracket_index = 0;

            int prev = start;
            // First pass: records each run of consecutive vertices at the point's height as a pair
            // of first and last index. Indices below start get polygon.Count added, so a pair
            // stays ascending in walk order even when the run wraps past index 0.
            while (i < polygon.Count)
            {
                bool equal = EqualWithTolerance(polygon[index].Y, point.Y, 0.001f);
                if (equal)
                {
                    if (!inBracket)
                    {
                        inBracket = true;
                        start_of_bracket_index = index;
                    }
                }
                else
                {
                    if (inBracket)
                    {
                        inBracket = false;
                        pairs.Add(new IntegerPair(start_of_bracket_index < start ? start_of_bracket_index + polygon.Count : start_of_bracket_index,
                                                    prev < start ? prev + polygon.Count : prev));
                    }
                }
                ++i;
                prev = index;
                index = (index + 1) % polygon.Count;
            }
            // A run still open at the end of the walk ends at the vertex before start.
            if (inBracket)
            {
                int next_after_last = (start - 1 + polygon.Count) % polygon.Count;
                pairs.Add(new IntegerPair(start_of_bracket_index < start ? start_of_bracket_index + polygon.Count : start_of_bracket_index,
                                            next_after_last < start ? next_after_last + polygon.Count : next_after_last));
            }

            Vec2 intersection;
            int pair_index = 0;
            int counter = 0;
            index = start;
            // Second pass: walks the edges from start and treats each recorded run as one event
            // instead of its separate edges.
            while (counter < polygon.Count)
            {
                int line_start = index;
                int line_end = (index + 1) % polygon.Count;
                bool looking_at_bracket = false;
                if (pair_index < pairs.Count)
                {
                    int actual_line_end = line_end < start ? line_end + polygon.Count : line_end;
                    if (actual_line_end >= pairs[pair_index].First && actual_line_end <= pairs[pair_index].Last)
                        looking_at_bracket = true;
                }
                if (looking_at_bracket)
                {
                    int before_bracket = (pairs[pair_index].First - 1 + polygon.Count) % polygon.Count;
                    int after_bracket = (pairs[pair_index].Last + 1 + polygon.Count) % polygon.Count;
                    int bit_to_add = 1;
                    // If the vertices just before and after the run are both above or both below
                    // the ray, the boundary only touches it, and adding 2 leaves the parity
                    // unchanged; otherwise the run adds 1 as a real crossing.
                    if (((polygon[before_bracket].Y < point.Y) && (polygon[after_bracket].Y < point.Y))
                        || ((polygon[before_bracket].Y > point.Y) && (polygon[after_bracket].Y > point.Y)))
                    {
                        bit_to_add = 2;
                    }

                    // The side is taken from the run's first vertex; the modulo undoes the offset
                    // added in the first pass.
                    bool isLeft = ((polygon[pairs[pair_index].First % polygon.Count].X < point.X));
                    if (isLeft)
                        countLeft += bit_to_add;
                    else
                        countRight += bit_to_add;

                    // Skips the rest of the run so its edges are not intersected again.
                    counter += (pairs[pair_index].Last - pairs[pair_index].First + 1);
                    index = pairs[pair_index].Last % polygon.Count;
                    pair_index++;
                }
                else
                {
                    bool hasIntersection = LinesIntersect(ray1, ray2, polygon[line_start], polygon[line_end], out intersection);
                    if (hasIntersection)
                    {
                        // A crossing at the point's own X means the point is on the boundary.
                        if (EqualWithTolerance(intersection.X, point.X, 0.001f))
                            return false;
                        if (intersection.X < point.X)
                            ++countLeft;
                        else if (intersection.X > point.X)
                            ++countRight;
                    }
                }

                index = (index + 1) % polygon.Count;
                ++counter;
            }

            if ((countLeft % 2 == 1) && (countRight % 2 == 1))
                return true;
            return false;
        }

        /// <summary>
        /// Uses the same denominator as LinesIntersect, so it is true exactly when LinesIntersect
        /// would reject the pair as parallel or collinear.
        /// </summary>
        public static bool LinesParallel(Vec2 line1Start, Vec2 line1End, Vec2 line2Start, Vec2 line2End)
        {
            float denominator = (line2End.Y - line2Start.Y) * (line1End.X - line1Start.X) - (line2End.X - line2Start.X) * (line1End.Y - line1Start.Y);

            if (Mathf.Abs(denominator) < EPSILON)
                return true;

            return false;
        }
    }
}
