/*
 * Static helpers returning the current UTC time and a fresh random Guid, recomputed on every read.
 */
using System;

namespace Footprints.Core
{
    public class Stamp
    {
        #region Static Methods
        public static DateTime Utc {
            get {
                return DateTime.UtcNow;
            }
        }
        
        public static Guid Guid {
            get {
                return System.Guid.NewGuid ();
            }
        }
        #endregion
    }
}
