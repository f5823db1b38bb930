/*
 * Holds a start year and a year count as mutable static settings.
 */
namespace Footprints.Payload
{
    public class Config
    {
        public static int START_YEAR = 2010;
        public static int NUMBER_OF_YEARS = 10;
    }
}
