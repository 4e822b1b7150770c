namespace MPCommon
{
    /// <summary>
    /// State of the multiplayer <see cref="Client"/> connection.
    /// </summary>
    public enum ClientState
    {
        /// <summary>Not connected: not started yet or stopped by the client.</summary>
        DisconnectedByClient,
        Connecting,
        Connected,
        /// <summary>The connection failed or was lost.</summary>
        DisconnectedByNetwork,
        /// <summary>The server refused the rider in the room.</summary>
        Banned,
        /// <summary>The server refused the client protocol version (the application must be updated).</summary>
        ServerRefusedOldClient,
        /// <summary>The server has already a connection of the same rider.</summary>
        ServerRefusedRiderAlreadyConnected,
    }
}
