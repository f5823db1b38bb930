namespace Footprints.Core
{
    using Plugin.Connectivity;

    // encapsulates the network status, including:
    // (1) isConnected - if the device has a valid network connection
    // (2) isServerReachable - if we can reach the server
    // (3) isOK - if the device is connected and the server is reachable
    // (4) isWifi - if a wifi connection is used
    // (5) isCellular - if a celluar connection is used
    //
    public class ConnectivitySensorData
    {
        public bool IsConnected { get; set; }
        public bool IsServerReachable { get; set; }
        /// <summary>
        /// Needs both checks, so a connection to an unreachable server is not OK. IsWifi and
        /// IsCellular are set separately, and nothing here keeps them exclusive.
        /// </summary>
        public bool IsOK { get { return this.IsConnected && this.IsServerReachable; } }
        public bool IsWifi { get; set; }
        public bool IsCellular { get; set; }
    }

}
