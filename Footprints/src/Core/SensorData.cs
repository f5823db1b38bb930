/*
 * Wraps a sensor reading with its update time; IsCached is true once DateCached has a value.
 */
namespace Footprints.Core
{
    using System;

    public class SensorData<T>
    {
        public T Value { get; set; }

        public DateTime DateUpdated { get; set; }

        // Mark when this value was cached.
        public DateTime? DateCached { get; set; }
        public bool IsCached { get { return DateCached.HasValue; } }

    }

}
