/*
 * Removes the "StaticColliders" holder object and everything under it at once; does nothing if it
 * cannot be found.
 */
using UnityEngine;

namespace Assets.Scripts.Level.Game
{
    public class StaticColliders
    {
        public static void ClearScene()
        {
            GameObject collidersHolder = GameObject.Find("StaticColliders");
            if (collidersHolder != null)
            {
                Object.DestroyImmediate(collidersHolder);
            }
        }
    }
}
