namespace Assets.Scripts.Level.Game
{
    // the level that fenced areas and fence lines belong to; it is only handed along
    public interface IFencedLevel
    {
    }
}
