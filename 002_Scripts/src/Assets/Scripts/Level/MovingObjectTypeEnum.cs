namespace Assets.Scripts.Level
{
    // the animals; the values index MovingObjectCounter, are stored as a byte in level data,
    // and each name is the animal's prefab under Resources/Animals
    public enum MovingObjectTypeEnum
    {
        Cow,
        Sheep,
        Pig,
        Chicken,
        Lamb
    }
}
