/*
 * Turns a list of points into a closed ring of collision lines for a static obstacle, and animates
 * its prefab instance when struck. Create instantiates the prefab and passes the data's points in.
 * The constructor destroys the instance's "Points" child, builds the lines, and starts the first
 * child's Idle animation.
 */
using System.Collections.Generic;
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Game;
using Assets.Scripts.SimpleCollision;
using Box2DX.Common;
using UnityEngine;

namespace Assets.Scripts.Level.Unity
{

  public class StaticColliderRectangle
  {

    private const float DEFAULT_DENSITY = 1;

    private readonly Animation m_Animation;

    private readonly Vec2[] m_Points;

    private readonly List<CollisionLine> m_Lines = new List<CollisionLine>();

    public StaticColliderRectangle( Vec2[] positions, float density, float restitution, GameObject gameObject )
    {
      //Basic collision. We don't bother with restitution and the main reason is so that we can share code with dizzy triangles.
      Object.DestroyImmediate(gameObject.GetChildObjectByName("Points"));
      // The caller's array is stored as is, not copied, so later changes to it also change
      // ContainsPoint.
      m_Points = positions;

      for ( int i = 0; i < positions.Length; i++ )
      {
        // The modulo wraps the last point back to the first. For four points the lines are 0-1,
        // 1-2, 2-3 and 3-0.
        int next = ( i + 1 ) % positions.Length;

        m_Lines.Add( CollisionLine.Create( positions[i], positions[next] ) );
      }

      m_Animation = gameObject.transform.GetChild( 0 ).animation;
      m_Animation.Play( "Idle" );
    }

    public void OnHitByAnimal()
    {
      // The Hit animation plays now and Idle is queued to follow it.
      m_Animation.Play( "Hit" );
      m_Animation.PlayQueued( "Idle" );
    }

    public List<CollisionLine> Lines
    {
      get { return m_Lines; }
    }

    /// <summary>
    /// Passes the stored points to MyCollision's convex polygon point test.
    /// </summary>
    public bool ContainsPoint( Vec2 point )
    {
      return MyCollision.SimpleConvexPolyContainsPoint( point, m_Points );
    }

    public static StaticColliderRectangle Create( StaticColliderDataLines staticDataLines )
    {
      GameObject gameObject = staticDataLines.PrefabData.CreateInstance( "StaticColliders", true );

      return new StaticColliderRectangle( staticDataLines.Points, DEFAULT_DENSITY, staticDataLines.Restitution, gameObject );
    }
  }

}
