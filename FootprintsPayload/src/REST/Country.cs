/*
 * Carries a country keyed by a string Id, and a language keyed by an int Id with a Code.
 */
namespace Footprints.Payload.REST
{
    public class Country
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Language
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
