namespace Assets.Scripts.Level.Game
{
    // told by the FencedLevel what happens in play
    public interface IGameEventListener
    {
        // the cutting fence was struck by animals; true when every one of them was already dazed
        void OnFenceStruck(bool animalWasDizzy);
        void OnGameWon();
        void OnGameOver();
    }
}
