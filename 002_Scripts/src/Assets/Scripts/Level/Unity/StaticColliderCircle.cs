/*
 * Pairs a static physics circle with the prefab instance that shows it, and plays that instance's
 * animations when it is struck. Create instantiates the prefab and converts the instance's
 * position into physics space. The constructor then builds a zero-velocity circle marked static,
 * and starts the first child's Idle animation.
 */
using Assets.Scripts.Level.Data;
using Assets.Scripts.SimpleCollision;
using Box2DX.Common;
using UnityEngine;

namespace Assets.Scripts.Level.Unity
{

  public class StaticColliderCircle
  {

    private const float DEFAULT_DENSITY = 1;

    private readonly MovingCircle m_Circle;

    private readonly Animation m_Animation;

    public StaticColliderCircle( Vec2 position, float radius, float density, float restitution, GameObject gameObject )
    {
      m_Circle = new MovingCircle( position, new Vec2( 0, 0 ), radius, density, restitution );
      m_Circle.SetStatic( true );

      m_Animation = gameObject.transform.GetChild( 0 ).animation;
      m_Animation.Play( "Idle" );
    }

    /// <summary>
    /// Hit plays now and Idle is queued behind it, so the collider returns to idling once the hit
    /// animation ends.
    /// </summary>
    public void OnHitByAnimal()
    {
      m_Animation.Play( "Hit" );
      m_Animation.PlayQueued( "Idle" );
    }

    public MovingCircle Circle
    {
      get { return m_Circle; }
    }

    /// <summary>
    /// Squared distance is compared with squared radius, so points on the edge count. For example,
    /// with radius 2 a point at distance 2 gives 4 &lt;= 4, which is true.
    /// </summary>
    public bool ContainsPoint( Vec2 point )
    {
      if ( ( point - m_Circle.Position ).LengthSquared() <= m_Circle.Radius * m_Circle.Radius ) return true;
      return false;
    }

    /// <summary>
    /// The density comes from DEFAULT_DENSITY, not from the data; radius and restitution come from
    /// the data.
    /// </summary>
    public static StaticColliderCircle Create( StaticColliderDataCircle staticDataCircle )
    {
      GameObject gameObject = staticDataCircle.PrefabData.CreateInstance( "StaticColliders", true );

      return new StaticColliderCircle( gameObject.transform.position.ToPhysics(),
        staticDataCircle.Radius, DEFAULT_DENSITY, staticDataCircle.Restitution, gameObject );
    }

  }

}
