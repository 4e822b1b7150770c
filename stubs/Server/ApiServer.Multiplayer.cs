// Stand-in for the Sydenor API server: the multiplayer gateway path. /multiplayer/server (by routeId or onlineRaceId)
// gives the multiplayer server stand-in's loopback address, from the setting Multiplayer (the server started with this
// one); the live riders of a route count the riders in its room there.
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    public sealed partial class ApiServer
    {
        /// <summary>The multiplayer server that /multiplayer/server names (none: the path answers 404).</summary>
        public MultiplayerServer Multiplayer { get; set; }

        Reply MultiplayerContent(Request r, string path)
        {
            if (r.Method + " " + path != "GET multiplayer/server") return null;
            if (Multiplayer == null) return Error(404, 404, "No multiplayer server");
            return Ok(new JsonObject { ["connectionString"] = Multiplayer.Address });
        }

        // The live riders of a route: the riders in its room on the multiplayer server.
        int LiveRiders(int routeId) => Multiplayer?.RidersIn(MultiplayerServer.KindRoute, routeId) ?? 0;
    }
}
