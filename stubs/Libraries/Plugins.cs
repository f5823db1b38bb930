// Stand-ins for the phone's network and GPS as Plugin.Connectivity and Plugin.Geolocator expose
// them (parts of the device, not served by any registry). Their state is set by the stand-in
// device; IsRemoteReachable answers from that state and never dials the host it is given.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Wimax,
        Other,
        Bluetooth
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }
}

namespace Plugin.Connectivity
{
    public class DeviceConnectivity : IConnectivity
    {
        public bool IsConnected { get; set; } = true;
        public ConnectionType ConnectionType { get; set; } = ConnectionType.WiFi;

        public IEnumerable<ConnectionType> ConnectionTypes => IsConnected ? new[] { ConnectionType } : new ConnectionType[0];

        public Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000) => Task.FromResult(IsConnected);
    }

    public static class CrossConnectivity
    {
        public static DeviceConnectivity Device { get; } = new DeviceConnectivity();

        public static IConnectivity Current => Device;
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationEnabled { get; }
        bool IsGeolocationAvailable { get; }
        Task<Position> GetPositionAsync(int timeoutMilliseconds = -1);
    }
}

namespace Plugin.Geolocator
{
    public class DeviceGeolocator : IGeolocator
    {
        public double DesiredAccuracy { get; set; }
        public bool IsGeolocationEnabled { get; set; } = true;
        public bool IsGeolocationAvailable => Position != null;
        public Position Position { get; set; }

        /// <summary>
        /// The timeout and DesiredAccuracy are ignored, and the answer comes at once from Position,
        /// whereas Geolocator waits up to the timeout for a fix.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeoutMilliseconds = -1) =>
            Position == null ? Task.FromException<Position>(new TaskCanceledException()) : Task.FromResult(new Position { Latitude = Position.Latitude, Longitude = Position.Longitude });
    }

    public static class CrossGeolocator
    {
        public static DeviceGeolocator Device { get; } = new DeviceGeolocator();

        public static IGeolocator Current => Device;
    }
}

namespace ModernHttpClient
{
    /// <summary>
    /// A plain HttpClientHandler here; ModernHttpClient's handler sends requests through the
    /// platform's native HTTP stack.
    /// </summary>
    public class NativeMessageHandler : System.Net.Http.HttpClientHandler
    {
    }
}
