namespace MPCommon
{
    /// <summary>
    /// Settings of the multiplayer library.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Logs the multiplayer traffic in detail.
        /// </summary>
        public static bool Debug = false;
    }
}
