/*
 * Geometry helpers for convex polygons given as ordered vertices, where each vertex joins the next
 * and the last closes back to the first. The centroid methods accumulate signed shoelace terms in
 * one pass. The line builders walk the same edges with modulo indexing. ExtendConvexPolygon shifts
 * each edge outward and rebuilds the vertices by intersecting neighbouring shifted edges through
 * MyCollision.LinesIntersect.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Level.Game;
using Box2DX.Common;

namespace Assets.Scripts.MyMath
{
	public static class ConvexPolygonUtils
	{
		/// <summary>
		/// Computes the area-weighted centroid by the shoelace formula. The loop covers every edge
		/// but the last, and the block below adds the closing edge. Example: the unit square
		/// (0,0),(1,0),(1,1),(0,1) gives d terms 0, 1, 1, 0, so area is 2*0.5 = 1 and the centroid
		/// is (3/6, 3/6) = (0.5, 0.5). Clockwise order flips the signs of the area and the sums
		/// together, so the result is the same. An empty array throws on index -1.
		/// </summary>
		public static Vec2 CentreOfConvexPolygon(Vec2[] points)
		{
			Vec2 centroid = new Vec2(0.0f, 0.0f);

			float area = 0.0f;
			for (int i = 0; i < points.Length - 1; i++)
			{
				float x0 = points[i].X;
				float y0 = points[i].Y;

				float x1 = points[i + 1].X;
				float y1 = points[i + 1].Y;

				float d = x0 * y1 - x1 * y0;

				area += d;
				centroid.X += (x0 + x1) * d;
				centroid.Y += (y0 + y1) * d;
			}

			{
				float x0 = points[points.Length - 1].X;
				float y0 = points[points.Length - 1].Y;

				float x1 = points[0].X;
				float y1 = points[0].Y;

				float d = x0 * y1 - x1 * y0;

				area += d;
				centroid.X += (x0 + x1) * d;
				centroid.Y += (y0 + y1) * d;
			}

			area *= 1.0f / 2.0f;
			centroid.X *= 1.0f / (6.0f * area);
			centroid.Y *= 1.0f / (6.0f * area);

			return centroid;
		}

		/// <summary>
		/// Same computation as the array overload, over a List.
		/// </summary>
		public static Vec2 CentreOfConvexPolygon(List<Vec2> points)
		{
			Vec2 centroid = new Vec2(0.0f, 0.0f);

			float area = 0.0f;
			for (int i = 0; i < points.Count - 1; i++)
			{
				float x0 = points[i].X;
				float y0 = points[i].Y;

				float x1 = points[i + 1].X;
				float y1 = points[i + 1].Y;

				float d = x0 * y1 - x1 * y0;

				area += d;
				centroid.X += (x0 + x1) * d;
				centroid.Y += (y0 + y1) * d;
			}

			{
				float x0 = points[points.Count - 1].X;
				float y0 = points[points.Count - 1].Y;

				float x1 = points[0].X;
				float y1 = points[0].Y;

				float d = x0 * y1 - x1 * y0;

				area += d;
				centroid.X += (x0 + x1) * d;
				centroid.Y += (y0 + y1) * d;
			}

			area *= 1.0f / 2.0f;
			centroid.X *= 1.0f / (6.0f * area);
			centroid.Y *= 1.0f / (6.0f * area);

			return centroid;
		}

		/// <summary>
		/// Each line starts one edge length before its edge and ends one edge length past it, three
		/// times the edge in all; e.g. edge (0,0)-(1,0) becomes (-1,0)-(2,0).
		/// </summary>
		public static Line[] CreateExtendedLines(Vec2[] points)
		{
			Line[] lines = new Line[points.Length];
			for (int i = 0; i < points.Length; ++i)
			{
				int startPointIndex = i;
				int endPointIndex = (i + 1) % points.Length;

				Vec2 dir = points[endPointIndex] - points[startPointIndex];
				lines[i] = new Line(points[startPointIndex] - dir, points[endPointIndex] + dir);
			}
			return lines;
		}

		/// <summary>
		/// Builds a polygon pushed out by distance: each edge is shifted along the direction from
		/// centre to its midpoint, and each vertex is rebuilt where neighbouring shifted edges
		/// meet.
		/// </summary>
		public static Vec2[] ExtendConvexPolygon(Vec2[] points, float distance, Vec2 centre)
		{
			Vec2[] extendedPoints = new Vec2[points.Length];

			Vec2[] p1s = new Vec2[points.Length];
			Vec2[] p2s = new Vec2[points.Length];

			//Rebuild polygon
			for (int i = 0; i < points.Length; ++i)
			{
				int startPointIndex = i;
				int endPointIndex = (i + 1) % points.Length;

				Vec2 dir = points[endPointIndex] - points[startPointIndex];

				Vec2 midPoint = points[startPointIndex] + dir * 0.5f;
				// This direction is perpendicular to the edge only when centre lies on the edge's
				// perpendicular bisector. Example: square (-1,-1),(1,-1),(1,1),(-1,1) with centre
				// at the origin and distance 1 moves edge 0 to y=-2 and edge 3 to x=-2, so vertex
				// 0 becomes (-2,-2).
				Vec2 normal = midPoint - centre;
				normal.Normalize();

				// Extending each shifted edge by its own length at both ends lets neighbouring
				// edges still cross after the shift.
				p1s[i] = points[startPointIndex] + normal * distance - dir;
				p2s[i] = points[endPointIndex] + normal * distance + dir;
			}

			for (int i = 0; i < points.Length; ++i)
			{
				int pIndex1 = i;
				// Vertex i is where shifted edge i-1 meets shifted edge i; for i = 0, edge i-1
				// wraps to the last edge.
				int pIndex2 = (i - 1 + points.Length) % points.Length;

				MyCollision.LinesIntersect(p1s[pIndex2], p2s[pIndex2], p1s[pIndex1], p2s[pIndex1], out extendedPoints[i]);
			}
			return extendedPoints;
		}

		public static Line[] CreateLines(Vec2[] points)
		{
			Line[] lines = new Line[points.Length];
			for (int i = 0; i < points.Length; ++i)
			{
				int startPointIndex = i;
				int endPointIndex = (i + 1) % points.Length;

				lines[i] = new Line(points[startPointIndex], points[endPointIndex]);
			}
			return lines;
		}
	}
}
