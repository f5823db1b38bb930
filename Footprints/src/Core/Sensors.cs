/*
 * Reports device connectivity and GPS state as SensorData snapshots, each stamped with the UTC
 * time it was built. The connectivity check runs in two steps, link up and then a fixed remote
 * host reachable, and returns at the first step that fails. GPS reads go through the shared
 * geolocator and never throw; every failure becomes a snapshot with no location. A successful fix
 * can also be written to the blob cache under the key and expiration given at construction.
 */
using System;
using Plugin.Geolocator.Abstractions;
using System.Threading.Tasks;
using Akavache;
using Plugin.Geolocator;
using Plugin.Connectivity;
using System.Linq;
using System.Reactive.Linq;
using Plugin.Connectivity.Abstractions;

namespace Footprints.Core
{
    public class Sensors
    {
        /// <summary>
        /// Used only by StoreGps; this class writes to the cache but never reads from it.
        /// </summary>
        IBlobCache _cache;
        CacheConfig _gpsCacheConfig;

        public Sensors (IBlobCache cache, CacheConfig gpsCacheConfig)
        {
            _cache = cache;
            _gpsCacheConfig = gpsCacheConfig;
        }

        /// <summary>
        /// Builds one of three results: not connected, connected but the remote host unreachable,
        /// or fully connected with WiFi and cellular flags. Both flags can be false when only other
        /// connection types are present.
        /// </summary>
        public async Task<SensorData<ConnectivitySensorData>> GetConnectivityAsync ()
        {
            var c = CrossConnectivity.Current;
            if (!c.IsConnected)
                return new SensorData<ConnectivitySensorData> {
                    Value = new ConnectivitySensorData {
                        IsConnected = false
                    },
                    DateUpdated = Stamp.Utc
                };

            // Test server reachable
            var isServerReachable = await c.IsRemoteReachable ("http://cnn.com", 80, 5000);
            // The probe waits up to 5000 ms on port 80. A false result returns connected but
            // unreachable, with the connection-type flags left unset.
            if (!isServerReachable)
                return new SensorData<ConnectivitySensorData> {
                    Value = new ConnectivitySensorData {
                        IsConnected = true,
                        IsServerReachable = false
                    },
                    DateUpdated = Stamp.Utc
                };

            // Return valid sensor data
            return new SensorData<ConnectivitySensorData> {
                Value = new ConnectivitySensorData {
                    IsConnected = true,
                    IsServerReachable = true,
                    // Return a flag for all connection types 
                    IsWifi = c.ConnectionTypes.Contains (Plugin.Connectivity.Abstractions.ConnectionType.WiFi),
                    IsCellular = c.ConnectionTypes.Contains (Plugin.Connectivity.Abstractions.ConnectionType.Cellular)
                },
                DateUpdated = Stamp.Utc
            };
        }

        /// <summary>
        /// Stamps DateCached just before the write, which replaces the single GPS entry and
        /// restarts its expiration.
        /// </summary>
        protected async Task StoreGps (SensorData<GpsStatusSensorData> gpsSensor)
        {
            // Save time saved
            gpsSensor.DateCached = Stamp.Utc;
            await _cache.InsertObject (_gpsCacheConfig.Key, gpsSensor, _gpsCacheConfig.Expiration);
        }

        public async Task<SensorData<GpsStatusSensorData>> GetGpsAsync (bool cacheResult)
        {
            var locator = CrossGeolocator.Current;
            locator.DesiredAccuracy = 50; //high accuracy is desired

            // The enabled and available checks sit inside the try, so an exception from them also
            // ends in the catch result.
            try {
                // Not enabled
                if (!locator.IsGeolocationEnabled)
                    return new SensorData<GpsStatusSensorData> {
                        DateUpdated = Stamp.Utc,
                        Value = new GpsStatusSensorData {
                            IsEnabled = false,
                            CurrentLocation = null
                        }
                    };
            
                // Not available
                if (!locator.IsGeolocationAvailable)
                    return new SensorData<GpsStatusSensorData> {
                        DateUpdated = Stamp.Utc,
                        Value = new GpsStatusSensorData {
                            IsEnabled = true,
                            CurrentLocation = null
                        }
                    };
            
                // Try and get an updated location
                var result = await locator.GetPositionAsync (10000);
            
                // Everything worked, store result then return
                var data = new SensorData<GpsStatusSensorData> {
                    DateUpdated = Stamp.Utc,
                    Value = new GpsStatusSensorData {
                        IsEnabled = true,
                        CurrentLocation = result
                    }
                };  

                // Only a successful fix is cached. Disabled, unavailable and failed reads are
                // never stored, so the entry keeps the last good location until it expires.
                if (cacheResult)
                    await StoreGps (data);

                return data;
            }
            catch (Exception) {
                // A 10000 ms timeout or any other error gives IsEnabled true with a null location.
                // That is the same shape as the unavailable case, so callers cannot tell the two
                // apart.
                return new SensorData<GpsStatusSensorData> {
                    DateUpdated = Stamp.Utc,
                    Value = new GpsStatusSensorData {
                        IsEnabled = true,
                        CurrentLocation = null
                    }
                };
            }
        }
    }
}
