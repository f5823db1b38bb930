namespace Footprints.Core
{
    using System;

    /// <summary>
    /// Represents the identity for the cached item
    /// </summary>
    public class CacheConfig
    {
        public string Key { get; set; }
        /// <summary>
        /// Passed to Akavache as a relative expiry on each insert, counted from that write.
        /// </summary>
        public TimeSpan Expiration { get; set; }
    }

}
