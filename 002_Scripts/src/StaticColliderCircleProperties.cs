/*
 * Holds a radius and a restitution value as inspector fields.
 */
using UnityEngine;

public class StaticColliderCircleProperties : MonoBehaviour
{

  public float Radius;
  public float Restitution;
}
