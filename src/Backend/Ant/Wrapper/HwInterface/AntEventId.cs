namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// ANT channel event / response codes (ANT Message Protocol and Usage, chapter 9.5.6), third byte of a response event.
    /// </summary>
    public enum AntEventId : byte
    {
    }
}
