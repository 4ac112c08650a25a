namespace controls
{
    /// <summary>States of GameClientSide, in the order a game goes through them.</summary>
    public enum GameClientState
    {
        Init,
        Rebuilding,
        StartGame,
        StartTurn,
        StartTurnReady,
        WaitingStartMove,
        WaitingPlayerInput,
        ProcessingPlayerActions,
        EndTurn,
        Timeup,
        ConcedeGame,
        WaitingEndGame,
        EndingGame,
        EndGame,
    }
}
