// Stand-in for the Sydenor API server: the classic (non-smart) trainers' catalogue, /utility/trainers, from
// data/trainers.json in the shape that TrainerDataFactory reads (id, name, brand, trainerclass, resistancelevel,
// featured, and powercurve: the coefficients of power in W as a polynomial of speed in km/h).
using System.IO;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    public sealed partial class ApiServer
    {
        // The answer of a device path, or null when the path is not one of them.
        Reply DeviceContent(Request r, string path)
        {
            if (r.Method + " " + path != "GET utility/trainers") return null;
            return Authorized(r, out _) ?? Ok(JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "trainers.json"))));
        }
    }
}
