/*
 * Logs a new user in with a chosen jersey, then checks everything on the player's thread, where
 * Unity objects are read. It checks that the jerseys were downloaded into the data folder, that
 * the route is drawn on the map with the camera aimed at the route's middle, and that the
 * virtual-partners rider model wears the user's jersey texture. Until polls a condition through
 * the fixture's frame-running wait and then checks it once more on the player's thread.
 */
using System;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using Mapbox.Unity.Map;
using Mapbox.Utils;
using PeldaRia.Map;
using Sydenor.Backend.AR;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Map;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests
{
    // The dashboard's background as a new user logs in: the jerseys, the selected route's map and the rider model of the
    // virtual-partners tile.
    [Collection("app")]
    public class MapAndModelTests
    {
        readonly AppFixture app;

        public MapAndModelTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        // Runs frames until the condition holds on the player's thread, for at most the given time.
        bool Until(Func<bool> condition, float seconds = 10f) => app.WaitFor(_ => condition(), seconds) != null && app.OnPlayer(p => condition());

        [Fact]
        public void AtLogInTheJerseysLoadTheMapShowsTheRouteCentredAndTheTileModelWearsTheUsersJersey()
        {
            // A fresh name on each run gives a user with no saved state.
            string name = "m" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            // The store is locked while the profile is changed, as the other store edits in these
            // tests do.
            lock (app.Server.Store) user.Profile["jersey_id"] = 1;
            app.LogInToTheDashboard(user.Email, "Secret123!");
            app.WaitFor("Yvonand - Payerne");

            // The jerseys folder is built from AppConfig.DataDir inside the player; jersey files
            // are named by their ids, so files 1 and 2 must both be there.
            string jerseys = app.OnPlayer(p => Path.Combine(AppConfig.DataDir, "jerseys"));
            Assert.True(Until(() => File.Exists(Path.Combine(jerseys, "1")) && File.Exists(Path.Combine(jerseys, "2"))));

            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<RouteMapController>().MapLoaded && GameObject.Find("TrajectoryMesh") != null));
            app.OnPlayer(p =>
            {
                var map = UnityEngine.Object.FindObjectOfType<MapControl>();
                var trajectory = map.Trajectory;
                Assert.Equal(24, trajectory.PointCount);
                Assert.Equal(46.8003, trajectory.GetLatLonAt(0).x, 4);
                Assert.Equal(13, map.GetComponent<AbstractMap>().AbsoluteZoom);

                // The camera looks at the middle of the route's bounds, not at its start.
                var points = Enumerable.Range(0, trajectory.PointCount).Select(i => trajectory.GetLatLonAt(i)).ToList();
                // The middle is the centre of the points' bounding box in latitude and longitude,
                // turned into a world position.
                var middle = map.GetWorldPosition(new Vector2d((points.Min(q => q.x) + points.Max(q => q.x)) / 2, (points.Min(q => q.y) + points.Max(q => q.y)) / 2));
                var camera = UnityEngine.Object.FindObjectOfType<RouteMapController>().UnityCamera.transform;
                // This is where the camera's forward ray meets the ground plane y = 0. For a
                // camera at y = 100 with forward.y = -0.5, the point lies 200 units along forward.
                var seen = camera.position - camera.forward * (camera.position.y / camera.forward.y);
                // Allowed miss, in world units.
                float tile = 100f;
                Assert.True(Vector2.Distance(new Vector2(seen.x, seen.z), new Vector2(middle.x, middle.z)) < tile, $"the camera looks at {seen}, the route's middle is {middle}");
                // The point looked at must also be away from the world origin, so a camera left at
                // its default position does not pass.
                Assert.True(Vector2.Distance(new Vector2(seen.x, seen.z), Vector2.zero) > tile);
                return 0;
            });

            // The jersey id read from the app's user manager confirms that the profile's jersey_id
            // reached the app.
            int jerseyId = app.OnPlayer(p => IoC.Get<IUserManager>().GetUser().JerseyId);
            Assert.Equal(1, jerseyId);
            Assert.True(Until(() =>
            {
                var model = UnityEngine.Object.FindObjectOfType<VirtualPartnersRiderModelView>();
                // The worn texture is the main texture of the model's child named Character, or
                // null while there is no such child.
                var worn = model.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "Character")?.GetComponent<Renderer>().material.mainTexture;
                var arManager = IoC.Get<ARManager>();
                var jersey = arManager.LoadModelTextures(jerseyId, out bool isNew).JerseyTexture;
                // If this check loaded the textures itself, it unloads them again so the loaded
                // set is left as it was.
                if (isNew) arManager.UnloadModelTextures(jerseyId);
                // True only when the model reports the user's jersey and its character wears that
                // same texture object.
                return model.JerseyId == jerseyId && jersey != null && worn == jersey;
            }));
        }
    }
}
