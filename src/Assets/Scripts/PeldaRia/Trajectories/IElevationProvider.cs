namespace PeldaRia.Trajectories
{
    /// <summary>
    /// Gives the terrain elevation (meters) at a geographic position.
    /// </summary>
    public interface IElevationProvider
    {
        double GetElevation(double lat, double lon);
    }
}
