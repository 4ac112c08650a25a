namespace network
{
    /// <summary>Whether the game server connection is up, as the client last saw it.</summary>
    public enum ConnectivityStatus
    {
        Connected,
        Disconnected,
    }
}
