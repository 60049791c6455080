/*
 * Unity component holding an animal type and a count; GetTargetData wraps them in a new Target on
 * each call.
 */
using Assets.Scripts.Level;
using Assets.Scripts.Level.Types;
using UnityEngine;
using GoalArea = Assets.Scripts.Level.Game.GoalArea;

public class GoalAreaProperties : MonoBehaviour {
    public MovingObjectTypeEnum Animal;
    public int Count;

    public Target GetTargetData()
    {
        return new Target(Animal, Count);
    }

}
