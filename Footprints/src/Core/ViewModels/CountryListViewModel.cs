/*
 * Keeps a list of countries and their downloaded locations in step between a remote location API,
 * a local Realm database and a country registry. Downloading fetches a country's locations and
 * writes them to Realm in one transaction. It then marks the country available with its location
 * count and saves it to the registry; removal reverses this and compacts the Realm file. Outcomes
 * go out through Subject-backed observables rather than return values, so views must subscribe
 * before calling the async methods.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Footprints.Core.API;
using Footprints.Core.Services;
using Footprints.Core.Services.ViewModel;
using Footprints.Core.Surveys;
using Footprints.Payload.REST;
using Realms;
using ReactiveUI;

namespace Footprints.Core.ViewModels
{
    public class CountryListViewModel : ReactiveObject
    {
        private Sensors _sensors;
        private LocationService _locationService;
        private CountryRegistry _registry;
        private LocationAPI _locationAPI;
        private Realm _realm;
        /// <summary>
        /// Load and LoadFromDatabase assign a new list instance here rather than editing the
        /// existing one.
        /// </summary>
        public ReactiveList<MenaCountry> Countries { get; set; }

        /// <summary>
        /// Wraps RefreshDataAsync for binding; the object parameter is ignored and the result is
        /// always Unit.Default.
        /// </summary>
        public ReactiveCommand<object, Unit> RefreshAsync { get; set; }

        #region Observable event
        /// <summary>
        /// None of these subjects is ever completed or given OnError; failures arrive as strings on
        /// the matching message subject.
        /// </summary>
        private readonly Subject<bool> _onNoConnection;
        public IObservable<bool> OnNoConnection { get { return _onNoConnection; } }

        private readonly Subject<bool> _onRefreshDone;
        public IObservable<bool> OnRefreshDone { get { return _onRefreshDone; } }

        private readonly Subject<bool> _onDownloadDone;
        public IObservable<bool> OnDownloadDone { get { return _onDownloadDone; } }

        private readonly Subject<string> _onRefreshMessage;
        public IObservable<string> OnRefreshMessage { get { return _onRefreshMessage; } }

        private readonly Subject<string> _onDownloadMessage;
        public IObservable<string> OnDownloadMessage { get { return _onDownloadMessage; } }

        private readonly Subject<bool> _onRemoveDone;
        public IObservable<bool> OnRemoveDone { get { return _onRemoveDone; } }
        #endregion

        public CountryListViewModel(LocationService locationService, CountryRegistry registry, Sensors sensors, Realm realm)
        {
            Countries = new ReactiveList<MenaCountry>();

            RefreshAsync = ReactiveCommand.CreateFromTask<object, Unit>(async _ =>
            {
                await RefreshDataAsync();
                return Unit.Default;
            });

            _onNoConnection = new Subject<bool>();
            _onRefreshDone = new Subject<bool>();
            _onDownloadDone = new Subject<bool>();
            _onRefreshMessage = new Subject<string>();
            _onDownloadMessage = new Subject<string>();
            _onRemoveDone = new Subject<bool>();

            _locationService = locationService;
            _registry = registry;
            _sensors = sensors;
            // The location API client is created here rather than injected, unlike the other
            // dependencies.
            _locationAPI = new LocationAPI();
            _realm = realm;
        }

        /// <summary>
        /// Fetches and stores the locations for one country code. When isTesting is true, the done
        /// and message subjects stay silent, but the no-connection subject still fires. Any
        /// exception, including one from Realm or the registry, is caught and its message sent to
        /// OnDownloadMessage.
        /// </summary>
        public async Task DownloadAsync(string code, bool isTesting = false)
        {
            try
            {
                var connectivity = await _sensors.GetConnectivityAsync();

                if (!connectivity.Value.IsOK)
                {
                    _onNoConnection.OnNext(true);
                    return;
                }

                var locations = await _locationAPI.GetCountryLocationsProxyAsync(code);

                // Filters the proxy result again by code, dropping rows of other countries; for
                // example, 5 rows with 3 matching the code leaves 3.
                locations = locations.Where(x => x.CountryCode == code).ToList();

                if (locations!=null && locations.Any())
                {

                    using (var trans = _realm.BeginWrite())
                    {

                        // Only rows with a positive Id are written; LocationCount below is taken
                        // from the list before this filter.
                        foreach (var location in locations.Where(x=>x.Id > 0))
                        {
                            var loc = new Services.ViewModel.Location();
                            loc.Id = location.Id;
                            loc.Name = location.Name;
                            loc.Latitude = location.Latitude;
                            loc.Longitude = location.Longitude;
                            loc.CountryCode = location.CountryCode;
                            loc.IsCountry = location.IsCountry;

                            // update:false asks Realm to insert rather than overwrite an existing
                            // object.
                            _realm.Add(loc,update:false);
                        }

                        // The commit comes before the country update, so a failure in the registry
                        // save below leaves the locations stored while the country keeps its old
                        // flags.
                        trans.Commit();
                    }

                    // The country is looked up in the in-memory list, so Countries must already be
                    // loaded by Load or LoadFromDatabase.
                    var country = Countries.FirstOrDefault(c => c.Code == code);
                    country.IsAvailable = true;
                    country.LocationCount = locations.Count;

                    await _registry.SaveNewOrUpdateAsync(country);

                    //do not fire event if this is run for testing
                    if (!isTesting)
                        _onDownloadDone.OnNext(true);

                }
                else
                {
                    if(!isTesting)
                        _onDownloadMessage.OnNext("No locations found");
                }

            }
            catch (Exception ex)
            {
                if (!isTesting)
                    _onDownloadMessage.OnNext(ex.Message);
            }
        }

        /// <summary>
        /// Deletes every stored Location with the given code in one write transaction, then marks
        /// the country unavailable with zero locations and saves it. Nothing here is caught, so
        /// exceptions reach the caller and OnRemoveDone does not fire.
        /// </summary>
        public async Task RemoveCountryLocationsAsync(string code)
        {
            using (var trans = _realm.BeginWrite())
            {
                var locations = _realm.All<Services.ViewModel.Location>().Where(x => x.CountryCode == code);
                _realm.RemoveRange(locations);
                trans.Commit();
            }

            var country = Countries.FirstOrDefault(c => c.Code == code);
            country.IsAvailable = false;
            country.LocationCount = 0;

            await _registry.SaveNewOrUpdateAsync(country);

            // Compact shrinks the Realm file after the deletion; it runs after the registry save
            // and before OnRemoveDone fires.
            Realm.Compact(_realm.Config);

            _onRemoveDone.OnNext(true);
        }

        /// <summary>
        /// Clears all Location objects, resets every country in the list, and saves them all in one
        /// registry call. No event is raised; only the returned task signals completion.
        /// </summary>
        public async Task RemoveAllLocationsAsync()
        {
            using (var trans = _realm.BeginWrite())
            {
                _realm.RemoveAll<Services.ViewModel.Location>();
                trans.Commit();
            }

            foreach(var country in Countries)
            {
                country.IsAvailable = false;
                country.LocationCount = 0;
            }

            await _registry.SaveNewOrUpdateAsync(Countries.ToList());

            Realm.Compact(_realm.Config);
        }

        /// <summary>
        /// Connectivity gates a rebuild from the local database; the location API is not contacted.
        /// Success pushes true to OnRefreshDone, and any exception's message goes to
        /// OnRefreshMessage.
        /// </summary>
        public async Task RefreshDataAsync()
        {
            try
            {
                var connectivity = await _sensors.GetConnectivityAsync();

                if (!connectivity.Value.IsOK)
                {
                    _onNoConnection.OnNext(true);
                    return;
                }

                await LoadFromDatabase();

                _onRefreshDone.OnNext(true);

            }catch(Exception ex)
            {
                _onRefreshMessage.OnNext(ex.Message);
            }
        }

        /// <summary>
        /// Builds the countries from the current Realm, saves them to the registry, then replaces
        /// Countries with a list holding them.
        /// </summary>
        public async Task LoadFromDatabase()
        {
            var data = _locationService.GetMenaCountries(_realm);
            await _registry.SaveNewOrUpdateAsync(data);

            Countries = new ReactiveList<MenaCountry>(data);
        }

        /// <summary>
        /// Prefers countries already saved in the registry; an empty collection triggers
        /// LoadFromDatabase, which also fills the registry.
        /// </summary>
        public async Task Load()
        {
            var collection = await _registry.GetCollectionAsync();
            if (!collection.Countries.Any())
            {
                await LoadFromDatabase();
            }
            else
            {
                Countries = new ReactiveList<MenaCountry>(collection.Countries);
            }
        }

        /// <summary>
        /// Downloads each test code, one after another, whose country is in the list and has no
        /// locations yet. Codes missing from Countries are skipped. isTesting is passed so that
        /// only the no-connection subject can fire.
        /// </summary>
        public async Task DownlaodTestCountries()
        {
            var downloads = _locationService.GetTestCodes();

            foreach (var country in downloads)
            {
                var selected = Countries.FirstOrDefault(x => x.Code == country);
                if (selected != null && selected.LocationCount == 0){
                    await DownloadAsync(country,true);
                }

            }
        }

        /// <summary>
        /// Swaps the Realm that every method reads from _realm at the moment it runs, including
        /// after an await inside a method already running.
        /// </summary>
        public void SetRealm(Realm realm)
        {
            _realm = realm;
        }
    }
}
