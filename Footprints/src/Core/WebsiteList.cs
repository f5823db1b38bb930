/*
 * Supplies fixed website addresses; ExplorePublicData returns a constant page address for
 * exploring public data.
 */
namespace Footprints.Core
{    
    using System;
    using ModernHttpClient;
    using System.Reactive.Linq;
    using Realms;

    public class WebsiteList
    {
        public string ExplorePublicData
        {
            get
            {
                return "https://site.example/ExploreData/Index";
            }
        }
        
    }

}
