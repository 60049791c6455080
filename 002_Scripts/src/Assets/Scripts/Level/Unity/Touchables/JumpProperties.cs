/*
 * Holds a radius and an animation name, which defaults to "Jump", as inspector fields.
 */
using UnityEngine;

namespace Assets.Scripts.Level.Unity.Touchables
{
    public class JumpProperties : MonoBehaviour
    {
        public float Radius;
        public string AnimationName = "Jump";
    }
}
