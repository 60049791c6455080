/*
 * Computes the signed area of a polygon given as a list of points, using the shoelace sum over
 * each edge.
 */
using System.Collections.Generic;
using Box2DX.Common;

namespace Assets.Scripts.MyMath
{
  public static class ConcavePolygonUtils
  {
    /// <summary>
    /// An empty list returns 0. A square (0,0),(1,0),(1,1),(0,1) sums 0+0+2+0 = 2 and returns 1;
    /// the same points in clockwise order give -1.
    /// </summary>
    public static float CalculateArea( List<Vec2> points )
    {
      float signedArea = 0;

      int j = 0;
      for ( int i = points.Count - 1; i >= 0; i-- )
      {
        signedArea += ( points[ j ].X + points[ i ].X ) * ( points[ j ].Y - points[ i ].Y );
        j = i;
      }
      return signedArea / 2;
    }
  }
}
