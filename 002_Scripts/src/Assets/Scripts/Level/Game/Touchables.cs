/*
 * Removes the "Touchables" holder object and all its children immediately; does nothing if it is
 * absent.
 */
using UnityEngine;

namespace Assets.Scripts.Level.Game
{
    public class Touchables
    {
        public static void ClearScene()
        {
            GameObject touchables = GameObject.Find("Touchables");
            if (touchables != null)
            {
                Object.DestroyImmediate(touchables);
            }
        }
    }
}
