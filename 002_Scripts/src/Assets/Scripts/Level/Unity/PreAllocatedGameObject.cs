/*
 * Wraps a Transform and caches its GameObject and Renderer at construction, so later calls can
 * toggle rendering, destroy the object or stretch it without looking them up again.
 */
using UnityEngine;

namespace Assets.Scripts.Level.Unity
{

  public class PreAllocatedGameObject
  {
    public PreAllocatedGameObject( Transform transform )
    {
      Transform = transform;
      GameObject = transform.gameObject;
      Renderer = transform.renderer;
    }

    public Transform Transform { get; private set; }

    public GameObject GameObject { get; private set; }

    public Renderer Renderer { get; private set; }

    public void DisableRendering()
    {
      Renderer.enabled = false;
    }

    public void EnableRendering()
    {
      Renderer.enabled = true;
    }

    public void Destroy()
    {
      Object.DestroyImmediate( GameObject );
    }

    /// <summary>
    /// Only the local y scale is replaced; x and z keep their current values.
    /// </summary>
    public void ScaleLength( float length )
    {
      Vector3 scale = Transform.localScale;
      scale.y = length;
      Transform.localScale = scale;
    }

  }

}
