namespace PeldaRia.Map
{
    public enum MapMode
    {
        Line, // Renders just one Line -> for example Normal Route
        BoundingBox, // Renders Playground -> for example challenges and workouts
    }
}
