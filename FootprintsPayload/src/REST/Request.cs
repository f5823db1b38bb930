/*
 * Supplies common envelope fields. Requests carry an ETag, the time made and a device id, and
 * responses carry an ETag and the time made.
 */
namespace Footprints.Payload.REST
{
    using System;

    public abstract class Request
    {
        public string ETag { get; set; }
        public DateTime RequestMade { get; set; }
        public string DeviceId { get; set; }
    }

    public abstract class Response
    {
        public string ETag { get; set; }
        public DateTime ResponseMade { get; set; }
    }
}
