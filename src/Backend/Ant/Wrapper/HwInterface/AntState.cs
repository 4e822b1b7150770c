namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// State of the ANT USB stick.
    /// </summary>
    public enum AntState
    {
        Ready,
        ReadyNoChannelAvailable,
        NotReady,
        Unavailable,
        Disposed
    }
}
