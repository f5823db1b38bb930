namespace Footprints.Core
{
    using Plugin.Geolocator;
    using Plugin.Geolocator.Abstractions;

    // encapsulates the gps device state including:
    // (1) isEnabled
    // (2) isAvailable (has a current position been set?)
    //
    public class GpsStatusSensorData
    {
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Depends only on a position being set, not on IsEnabled, so the two can disagree.
        /// </summary>
        public bool IsAvailable { get { return this.CurrentLocation != null; } }
        public Position CurrentLocation { get; set; }
    }

}
