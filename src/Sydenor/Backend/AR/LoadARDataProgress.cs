namespace Sydenor.Backend.AR
{
    /// <summary>
    /// Step of <see cref="ARManager.LoadARData"/>.
    /// </summary>
    public enum LoadARDataProgress
    {
        /// <summary>
        /// Reported in this order. Panoramas and models are reported even when the file has none.
        /// </summary>
        LoadingARFile,
        LoadingPanoramas,
        LoadingModels,
    }
}
