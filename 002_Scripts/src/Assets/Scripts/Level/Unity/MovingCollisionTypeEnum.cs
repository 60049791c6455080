namespace Assets.Scripts.Level.Unity
{
    // what a moving object last hit, handled on its next model update
    public enum MovingCollisionTypeEnum
    {
        Nothing,
        Fence,
        Bumper,
        OtherMovingLhs,
        OtherMovingRhs,
        Cutter
    }
}
