/*
 * Removes the scene object named "Scenery" and all its children immediately; does nothing if it is
 * absent.
 */
using UnityEngine;

namespace Assets.Scripts.Level.Game
{
    public class Scenery
    {
        public static void ClearScene()
        {
            GameObject sceneryHolder = GameObject.Find("Scenery");
            if (sceneryHolder != null)
            {
                Object.DestroyImmediate(sceneryHolder);
            }
        }
    }
}
