/*
 * Extension helpers that write and read Unity vectors and quaternions in a fixed component order,
 * convert between Box2D Vec2 physics coordinates and Unity world positions, and find scene objects
 * by name. The curved conversions treat the world as a circle of WORLD_RADIUS centred WORLD_RADIUS
 * below the origin, turning arc length into angles and back. The 2D variants just map X/Y to world
 * X/Z.
 */
using System;
using System.IO;
using System.Linq;
using Box2DX.Common;
using UnityEngine;

namespace Assets.Scripts
{
 public static class UnityExtensions
 {
  /// <summary>
  /// Writes x, y, z in the order ReadVector3 reads them, so the two must change together.
  /// </summary>
  public static void Serialise(this Vector3 vector, BinaryWriter bw)
  {
   bw.Write(vector.x);
   bw.Write(vector.y);
   bw.Write(vector.z);
  }

  public static void Serialise(this Vec2 vector, BinaryWriter bw)
  {
   bw.Write(vector.X);
   bw.Write(vector.Y);
  }

  /// <summary>
  /// Both axes must differ by strictly less than the tolerance.
  /// </summary>
  public static bool EqualWithTolerance(this Vec2 lhs, Vec2 rhs, float tolerance = Level.Game.MyCollision.EPSILON)
  {
   return Mathf.Abs(lhs.X - rhs.X) < tolerance && Mathf.Abs(lhs.Y - rhs.Y) < tolerance;
  }

  public static Vector3 ReadVector3(this BinaryReader br)
  {
   return new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
  }

  public static void Serialise(this Quaternion q, BinaryWriter bw)
  {
   bw.Write(q.x);
   bw.Write(q.y);
   bw.Write(q.z);
   bw.Write(q.w);
  }

  public static Quaternion ReadQuaternion(this BinaryReader br)
  {
   return new Quaternion(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
  }

  /// <summary>
  /// Searches only direct children and returns the first name match, or null.
  /// </summary>
  public static GameObject GetChildObjectByName(this GameObject parentObject, string name)
  {
   foreach (Transform child in parentObject.transform)
   {
    if (child.name == name)
     return child.gameObject;
   }

   return null;
  }

  /// <summary>
  /// Each axis is converted on its own: world X against height gives physics X, and world Z against
  /// height gives physics Y.
  /// </summary>
  public static Vec2 ToPhysics (this Vector3 world)
  {
   return new Vec2(WorldToPhysics(new Vector2(world.x, world.y)), WorldToPhysics(new Vector2(world.z, world.y)));
  }

  public static Vec2 ToPhysicsFrom2D(this Vector3 world)
  {
   return new Vec2(world.x, world.z);
  }

  public static Vec2 ThrowAwayY (this Vector3 world)
  {
   return new Vec2(world.x, world.z);
  }

  /// <summary>
  /// Treats the Vec2 as polar. Its length becomes an arc on the curved world, the point is swung
  /// round the vertical axis by its angle, then shifted down by WORLD_RADIUS with Z negated.
  /// </summary>
  public static Vector3 ToWorld(this Vec2 physics)
  {
   float angle = Mathf.Atan2(physics.Y, physics.X);
   float distance = physics.Length();
   Vector2 v1World = PhysicsToWorld(distance);
   Vector3 v1 = new Vector3(v1World.x, v1World.y, 0);
   Quaternion q1 = Quaternion.Euler(0, angle * Mathf.Rad2Deg, 0);
   Vector3 r1 = q1 * v1;
   return new Vector3(r1.x, r1.y - LevelEngine.WORLD_RADIUS, -r1.z);
  }

  public static Vector3 ToWorld2D(this Vec2 physics)
  {
   return new Vector3(physics.X, 0, physics.Y);
  }

  /// <summary>
  /// Takes the angle of the point from the centre below the origin and multiplies it by 300π/2π,
  /// which is the arc length on a circle of radius 150.
  /// </summary>
  private static float WorldToPhysics (Vector2 worldSpace)
  {
   // r = s * o / 2PI. find distance from origin and from this local world space find the physics space distance
   float angle = Mathf.Atan2(worldSpace.x, worldSpace.y + LevelEngine.WORLD_RADIUS);
   float x = angle / (Mathf.PI * 2.0f);
   return x * 300 * Mathf.PI;
  }

  private static Vector2 PhysicsToWorld (float distance)
  {
   // The distance as a fraction of WORLD_CIRCUMFERENCE gives the angle. For example, a quarter of
   // the circumference gives π/2 and the point (WORLD_RADIUS, 0).
   float o = ((distance / LevelEngine.WORLD_CIRCUMFERENCE) * (2.0f * Mathf.PI));
   float x = LevelEngine.WORLD_RADIUS * Mathf.Sin(o);
   float y = LevelEngine.WORLD_RADIUS * Mathf.Cos(o);
   return new Vector2(x, y);
  }

  /// <summary>
  /// Rotates by the position's angles about the world centre in X and Z, then applies yRot about
  /// the local vertical.
  /// </summary>
  public static Quaternion GameOrientation(this Vector3 pos, float yRot)
  {
   float z = Mathf.Atan2(pos.x, pos.y + LevelEngine.WORLD_RADIUS) * Mathf.Rad2Deg;
   float x = Mathf.Atan2(pos.z, pos.y + LevelEngine.WORLD_RADIUS) * Mathf.Rad2Deg;
   return Quaternion.Euler(x, 0, 0) * Quaternion.Euler(0, 0, -z) * Quaternion.Euler(0, yRot, 0);
  }

  public static Quaternion GameOrientation2D(this Vector3 pos, float yRot)
  {
   return Quaternion.Euler(0, yRot, 0);
  }

  /// <summary>
  /// GameObject.Find sees only active objects, so an inactive node of that name leads to a second
  /// one being created.
  /// </summary>
  public static GameObject GetOrCreateNode (this string name)
  {
   GameObject parent = GameObject.Find(name);
   if (parent == null)
    parent = new GameObject(name);
   return parent;
  }

  public static GameObject InstantiateAsChild (this string parentName, UnityEngine.Object obj)
  {
   GameObject parent = GetOrCreateNode(parentName);
   GameObject child = UnityEngine.Object.Instantiate(obj) as GameObject;
   child.transform.parent = parent.transform;
   return child;
  }
 }
}
