public enum TournamentPlayerState
{
    None,
    Unknown,
    Waiting,
    Playing,
    Connected,
    WaitingAfterDisconnection,
    Disconnected,
    Winner,
    Loser
}
