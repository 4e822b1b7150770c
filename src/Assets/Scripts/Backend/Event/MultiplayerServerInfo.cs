using JetBrains.Annotations;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// The multiplayer server of a route or an online race, as the API gateway gives it.
    /// </summary>
    [UsedImplicitly]
    public class MultiplayerServerInfo
    {
        /// <summary>
        /// Address of the server: "host:port".
        /// </summary>
        public string ConnectionString { get; set; }
    }
}
