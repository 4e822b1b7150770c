using System;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Cached data refreshed from the API; <see cref="LastRefreshed"/> tells how old the cached copy is.
    /// </summary>
    [Serializable]
    public class RefreshableData : BaseData
    {
        public DateTime LastRefreshed;
    }
}
