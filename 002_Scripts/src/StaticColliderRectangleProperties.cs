/*
 * Holds a restitution value as an inspector field.
 */
using UnityEngine;

public class StaticColliderRectangleProperties : MonoBehaviour
{

  public float Restitution;
}
