/*
 * Holds the OfflineExecutorService passed to its constructor and returns that same instance from
 * GetOfflineService, so whoever receives this binder can reach the service.
 */
using Android.Content;
using Footprints.Core;
using Android.OS;

namespace Footprints.Android.Services
{
    public class OfflineExecutorBinder : Binder
    {
        OfflineExecutorService service;

        public OfflineExecutorBinder(OfflineExecutorService service)
        {
            this.service = service;
        }

        public OfflineExecutorService GetOfflineService()
        {
            return service;
        }
    }
}
