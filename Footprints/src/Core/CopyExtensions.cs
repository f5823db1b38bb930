using Newtonsoft.Json;

namespace Footprints.Core
{
    public static class CopyExtensions
    {
        /// <summary>
        /// A deep copy, made by writing the object to JSON and reading it back.
        /// </summary>
        public static T Copy<T>(this T self)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(self));
        }
    }
}
