using fastJSON;

namespace PeldaRia
{
    /// <summary>
    /// fastJSON settings of the application.
    /// </summary>
    public static class fastJSONConfigurer
    {
        /// <summary>
        /// Sets the default parameters of <see cref="JSON"/>; call once at start.
        /// </summary>
        public static void Configure()
        {
            JSON.Parameters = GetParameters(true);
        }

        /// <param name="useExtensions">
        /// Write fastJSON's "$type" extensions; off for JSON read by other parties.
        /// </param>
        public static JSONParameters GetParameters(bool useExtensions)
        {
            return new JSONParameters
            {
                UseExtensions = useExtensions,
                UseEscapedUnicode = false,
            };
        }
    }
}
