// Stand-in for the Sydenor API server: the event paths. /multiplayer/event/list (filtered by status, sport, the user's
// involvement and finished, up to limit), /multiplayer/onlinerace/detail and /multiplayer/groupride/detail (the event
// with its riders), POST /multiplayer/event/register (checking the password where the event has one) and DELETE on
// the same path to unregister. All need the bearer of a user.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    public sealed partial class ApiServer
    {
        // The answer to an event path, or null when the path is not one.
        Reply Events(Request r, string path)
        {
            switch (r.Method + " " + path)
            {
                case "GET multiplayer/event/list": return EventList(r);
                case "GET multiplayer/onlinerace/detail": return EventDetail(r, "race", "onlinerace", "racers");
                case "GET multiplayer/groupride/detail": return EventDetail(r, "groupride", "event", "participants");
                case "POST multiplayer/event/register": return EventRegistration(r, register: true);
                case "DELETE multiplayer/event/register": return EventRegistration(r, register: false);
            }
            return null;
        }

        Reply EventList(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            string status = r["status"];
            if (status != null && !new[] { "active", "planned", "entering", "running", "finished" }.Contains(status))
                return Bad("Invalid value of status.");
            int limit = int.TryParse(r["limit"], out int l) && l > 0 ? l : 100;
            bool? finished = r["finished"] == null ? null : r["finished"] == "1";
            var found = Store.FindEvents(u.Id, status, r["suitableforcycling"] == "1", r["suitableforrunning"] == "1", r["userinvolved"] == "1", finished, limit);
            return Ok(new JsonArray(found.Select(e => (JsonNode)Store.EventJson(e)).ToArray()));
        }

        Reply EventDetail(Request r, string type, string eventKey, string ridersKey)
        {
            var denied = Authorized(r, out _);
            if (denied != null) return denied;
            var e = int.TryParse(r["id"], out int id) ? Store.FindEvent(id) : null;
            if (e == null || (string)e.Data["type"] != type) return Error(404, 404, "Unknown event.");
            var riders = new JsonArray(e.Registered.Select(userId => (JsonNode)Store.RiderJson(e, userId)).Where(x => x != null).ToArray());
            return Ok(new JsonObject { [eventKey] = Store.EventJson(e), [ridersKey] = riders });
        }

        Reply EventRegistration(Request r, bool register)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            if (!int.TryParse(r["id"], out int id)) return Bad("Invalid value of id.");
            string error = register ? Store.RegisterToEvent(id, u.Id, r["password"]) : Store.UnregisterFromEvent(id, u.Id);
            return error == null ? Ok(JsonValue.Create(true)) : Bad(error);
        }
    }
}
