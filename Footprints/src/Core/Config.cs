namespace Footprints.Core
{
    /// <summary>
    /// Config has no state, it is the central entry point to the configuration object model for the project.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// A four-digit year, then a two-digit month and day, joined by hyphens.
        /// </summary>
        public const string DateTimeInputFormat = "yyyy-MM-dd";
        /// <summary>
        /// "t" is the standard .NET short time pattern, so its output follows the current culture.
        /// </summary>
        public const string TimeInputFormat = "t";

        /// <summary>
        /// Each read builds a new instance, and nothing is shared between calls.
        /// </summary>
        public static StoreConfig Store
        {
            get { return new StoreConfig(); }
        }

        public static WebsiteList Website
        {
            get { return new WebsiteList(); }
        }
    }

}
