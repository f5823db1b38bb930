/*
 * Wraps a Lookup bundle in a Request, which adds an ETag, a timestamp and a device id.
 */
namespace Footprints.Payload.REST
{
    public class LookupRequest : Request
    {
        public Lookup Lookup { get; set; }
    }
}
