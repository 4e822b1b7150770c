namespace PeldaRia.Map
{
    /// <summary>
    /// Selects which tile set MapControl loads and how GetZoom picks the zoom.
    /// </summary>
    public enum MapMode
    {
        Trajectory, // Renders just one Line -> for example Normal Route
        BoundingBox, // Renders Playground -> for example challenges and workouts
    }
}
