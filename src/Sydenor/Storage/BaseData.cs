using System;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Data stored by a <see cref="BaseDao"/> under its Id.
    /// </summary>
    [Serializable]
    public class BaseData
    {
        public int Id;
    }
}
