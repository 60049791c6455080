using UnityEngine;

namespace Assets.Scripts.Level.Game
{
    public class Scenery
    {
        public static void ClearScene()
        {
            GameObject rosesHolder = GameObject.Find("Scenery");
            if (rosesHolder != null)
            {
                Object.DestroyImmediate(rosesHolder);
            }
        }
    }
}
