/*
 * A plain number-and-name pair with no behaviour of its own.
 */
namespace Footprints.Payload
{
    public class Segment
    {
        public int Number { get; set; }
        public string Name { get; set; }
    }
}
