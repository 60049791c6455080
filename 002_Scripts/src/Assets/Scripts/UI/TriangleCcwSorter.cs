/*
 * Sorts points by angle around a settable Centre. Points left of Centre.X come first, then the
 * rest, each half in counterclockwise order.
 */
using System.Collections.Generic;
using Box2DX.Common;

namespace Assets.Scripts.UI
{
 // sort the points to be anticlockwise around the centre point, to help avoid triangle issues

 public class TriangleCcwSorter : IComparer<Vec2>
 {
  private Vec2 m_Centre;

  public Vec2 Centre
  {
   get { return m_Centre; }
   set { m_Centre = value; }
  }

  public TriangleCcwSorter ()
  {
  }

  /// <summary>
  /// Splits points by side of Centre.X, then orders them by the sign of the cross product of their
  /// offsets. Points on the same ray go nearer first, by squared distance.
  /// </summary>
  public int Compare(Vec2 a, Vec2 b)
  {
   if (a.X - m_Centre.X >= 0 && b.X - m_Centre.X < 0)
    return 1;
   if (a.X - m_Centre.X < 0 && b.X - m_Centre.X >= 0)
    return -1;
   if (a.X - m_Centre.X == 0 && b.X - m_Centre.X == 0)
    return a.Y.CompareTo(b.Y);

   float cross = (a.X - m_Centre.X) * (b.Y - m_Centre.Y) - (b.X - m_Centre.X) * (a.Y - m_Centre.Y);
   if (cross < 0)
    return 1;
   if (cross > 0)
    return -1;

   float dista = (a.X - m_Centre.X) * (a.X - m_Centre.X) + (a.Y - m_Centre.Y) * (a.Y - m_Centre.Y);
   float distb = (b.X - m_Centre.X) * (b.X - m_Centre.X) + (b.Y - m_Centre.Y) * (b.Y - m_Centre.Y);
   return dista.CompareTo(distb);
  }
 }
}
