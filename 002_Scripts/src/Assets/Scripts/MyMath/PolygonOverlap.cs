/*
 * Separating axis test for two convex polygons. Each edge of either polygon gives a perpendicular
 * axis, and both polygons are projected onto it. A gap on any axis proves the polygons are apart,
 * while overlap on every axis means they intersect.
 */
using System.Collections.Generic;
using Box2DX.Common;

namespace Assets.Scripts.MyMath
{
    public static class PolygonOverlap
    {
        private static Vec2 GetEdge(List<Vec2> poly, int edgeIndex)
        {
            // Modulo wraps the end index back to vertex 0, so edge Count-1 is the closing edge.
            int startIndex = edgeIndex % poly.Count;
            int endIndex = (edgeIndex + 1) % poly.Count;
            return poly[endIndex] - poly[startIndex];
        }

        public static bool Overlap(List<Vec2> poly1, List<Vec2> poly2)
        {
            int poly1Count = poly1.Count;
            int poly2Count = poly2.Count;

            for (int i = 0; i < (poly1Count + poly2Count); ++i)
            {
                Vec2 edge;

                if (i < poly1Count)
                    edge = GetEdge(poly1, i);
                else
                    edge = GetEdge(poly2, i - poly1Count);

                Vec2 axis = new Vec2(-edge.Y, edge.X);
                axis.Normalize();

                float minA = 0.0f;
                float minB = 0.0f;

                float maxA = 0.0f;
                float maxB = 0.0f;

                ProjectPolygon(axis, poly1, ref minA, ref maxA);
                ProjectPolygon(axis, poly2, ref minB, ref maxB);

                // A positive distance is a gap. Touching intervals give 0 and count as
                // overlapping.
                if (IntervalDistance(minA, maxA, minB, maxB) > 0.0f)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Both bounds start at vertex 0's projection, so a value below min can never also be above
        /// max, and the else-if misses nothing.
        /// </summary>
        private static void ProjectPolygon(Vec2 axis, List<Vec2> polygon, ref float min, ref float max)
        {
            // To project a point on an axis use the dot product
            float d = DotProduct(axis, polygon[0]);
            min = d;
            max = d;
            for(int i = 0; i < polygon.Count; i++)
            {
                d = DotProduct(polygon[i], axis);
                if(d < min)
                {
                    min = d;
                }
                else if(d > max)
                {
                    max = d;
                }
            }
        }

        private static float DotProduct(this Vec2 lhs, Vec2 rhs)
        {
            return lhs.X * rhs.X + lhs.Y * rhs.Y;
        }

        private static float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            // Signed gap between the intervals, negative when they overlap; e.g. A [0,1] and B
            // [2,3] give 2 - 1 = 1, so Overlap returns false.
            if (minA < minB)
                return minB - maxA;

            return minA - maxB;
        }
    }
}
