/*
 * Survey question view for a location answer: a text box with a search button backed by a local
 * Realm database, a country spinner, a link to download locations and a line showing the current
 * choice. Search runs LoadLocations on a thread-pool thread, which fills Locations and hands their
 * names back to the UI thread as the autocomplete dropdown; picking an entry sets
 * _selectedLocation. The Location property turns this state into the REST Location: an exact match
 * for the typed text in the chosen country, otherwise the picked or restored location, otherwise a
 * location built from the text and country code, otherwise null. SetLookup supplies the countries
 * and SetAnswer restores a saved answer into the same fields.
 */
namespace Footprints.Android.Surveys.Views
{
    using Acr.UserDialogs;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Graphics;
    using global::Android.Runtime;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;
    using Core.Services;
    using Core.Services.ViewModel;
    using Payload;
    using Payload.REST;
    using Realms;
    using Splat;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Location = Payload.REST.Location;

    public class LocationQuestionView : QuestionView
    {
        #region Constants
        public const int QuestionTypeId = 6;
        #endregion
        #region Fields
        private LocationService _locationService;
        /// <summary>
        /// Holds the latest search results; LoadLocations replaces the whole list from a worker
        /// thread and the dropdown click handler reads it on the UI thread.
        /// </summary>
        private List<Core.Services.ViewModel.Location> Locations;
        /// <summary>
        /// The chosen location; an Id of 0 makes the Location getter try an exact search first.
        /// </summary>
        private Core.Services.ViewModel.Location _selectedLocation;
        private IUserDialogs _dialog;
        /// <summary>
        /// Opened in Initialize on the UI thread and used by the Location getter; LoadLocations
        /// opens its own instance because a Realm instance is bound to the thread that opened it.
        /// </summary>
        private Realm _realm;
        private Context _context;
        /// <summary>
        /// Null until SetLookup or SetAnswer's caller provides it; the spinner and the country
        /// lookups depend on it.
        /// </summary>
        private Lookup _lookups;
        #endregion

        #region Constructors
        /// <summary>
        /// Every constructor runs Start before Initialize, because Initialize needs the services
        /// and the _countries list that Start creates.
        /// </summary>
        public LocationQuestionView(Context context) : base(context)
        {
            Start(context);
            Initialize();
        }

        /// <summary>
        /// IsEditMode is set before Initialize, so in edit mode the text box does not take focus.
        /// </summary>
        public LocationQuestionView(Context context, bool isEditMode = false) : base(context, isEditMode)
        {
            IsEditMode = isEditMode;
            Start(context);
            Initialize();
        }

        public LocationQuestionView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Start(context);
            Initialize();
        }

        public LocationQuestionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Start(context);
            Initialize();
        }
        #endregion

        #region Properties
        public AutoCompleteTextView Answer { get; set; }

        public ImageButton Search { get; set; }

        public TextView DownloadLocations { get; set; }

        /// <summary>
        /// Spinner items; index 0 is the "pick a country" prompt, so spinner position p maps to
        /// Nationalities[p - 1].
        /// </summary>
        public List<string> _countries { get; set; }

        public Spinner Country { get; set; }

        public TextView SelectedLocationText { get; set; }

        public Location Location
        {
            get
            {
                // With nothing stored picked and, say, spinner position 3, the country is
                // Nationalities[2]; the typed text is searched exactly in it and the first hit is
                // cached in _selectedLocation, so later reads skip the search.
                if ((_selectedLocation?.Id ?? 0) == 0 && Country.SelectedItemPosition > 0)
                {
                    var country = _lookups.Nationalities.ElementAt(Country.SelectedItemPosition - 1);
                    var results = _locationService.SearchExact(_realm, Answer.Text, country.Id, 20);
                    if (results.IsTrue && results.Value.Count >= 1)
                    {
                        _selectedLocation = results.Value.First();
                        return _locationService.GetRestLocation(_selectedLocation);
                    }
                }

                // A picked or restored location is used as is.
                if (_selectedLocation != null )
                    return _locationService.GetRestLocation(_selectedLocation);

                // Last resort: a location without an id, made from the typed text and the chosen
                // country's code, offered only while the spinner is visible.
                if (Country.Visibility == ViewStates.Visible && Country.SelectedItemPosition > 0 && _lookups != null)
                {
                    var country = _lookups.Nationalities.ElementAt(Country.SelectedItemPosition - 1);
                    return _locationService.GetRestLocation(new Core.Services.ViewModel.Location()
                    {
                        Name = Answer.Text,
                        CountryCode = country.Id
                    });
                }

                return null;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Must run after Initialize, since it replaces the adapter of the Country spinner created
        /// there; the prompt is put back at index 0.
        /// </summary>
        public void SetLookup(Lookup lookups)
        {
            _lookups = lookups;
            _countries = _lookups.Nationalities.Select(c => c.Name).ToList();
            _countries.Insert(0, Context.GetString(Resource.String.COMMON__PICK_A_COUNTRY));
            Country.Adapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item, _countries.ToArray());
        }

        /// <summary>
        /// Resolves the services and creates empty collections; nothing here touches the views.
        /// </summary>
        private void Start(Context context)
        {
            _locationService = Locator.Current.GetService<LocationService>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
            Locations = new List<Core.Services.ViewModel.Location>();
            _context = context;
            _countries = new List<string>();
        }

        /// <summary>
        /// The Answer == null check makes repeated calls do nothing, so the controls are built once
        /// per view.
        /// </summary>
        public void Initialize()
        {
            if (this.Answer == null)
            {
                base.Initialize();
                var configuration = new RealmConfiguration("Realm.realm");
                _realm = Realm.GetInstance(configuration);

                var searchArea = new RelativeLayout(Context);
                searchArea.LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

                Answer = new AutoCompleteTextView(Context);
                Answer.LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                searchArea.AddView(Answer);
                Answer.ItemClick += (src, ev) =>
                {
                    // The dropdown may be filtered, so the clicked name is looked up in Locations;
                    // the bounds check protects against a click arriving after a newer search has
                    // replaced Locations.
                    var name = Answer.Adapter?.GetItem(ev.Position)?.ToString();
                    var index = Locations.FindIndex(x => x.Name == name);
                    if (index >= 0 && index < Locations.Count)
                    {
                        _selectedLocation = Locations[index];
                        Answer.Text = _selectedLocation.Name;
                        SelectedLocationText.Text = Context.GetString(Resource.String.COMMON__SELECTED_LOCATION) + " : " + _selectedLocation.Name;
                    }
                };

                Search = new ImageButton(Context);
                Search.SetImageResource(Resource.Drawable.search);
                var locationParms = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                locationParms.AddRule(LayoutRules.AlignParentRight);
                locationParms.AddRule(LayoutRules.RightOf, Answer.Id);
                Search.LayoutParameters = locationParms;
                searchArea.AddView(Search);

                Search.Click += (src, ev) =>
                {
                    // The loading indicator is shown here; LoadLocations hides it on both its
                    // success and error paths.
                    _dialog?.ShowLoading(Context.GetString(Resource.String.LOADING__LOADING));
                    // The search runs off the UI thread; results come back through RunOnUiThread.
                    ThreadPool.QueueUserWorkItem(o => LoadLocations(Answer.Text));
                };

                AddView(searchArea);

                var formHolder = new LinearLayout(Context);
                formHolder.Orientation = Orientation.Horizontal;
                var formHolderParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                formHolder.LayoutParameters = formHolderParams;

                Country = new Spinner(Context);
                // When reached from a constructor _lookups is still null, so the spinner starts
                // with an empty list until SetLookup fills it.
                if (_lookups != null)
                {
                    _countries = _lookups.Nationalities.Select(m => m.Name).ToList();
                    _countries.Insert(0, Context.GetString(Resource.String.COMMON__PICK_A_COUNTRY));
                }

                Country.Adapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item, _countries.ToArray());
                AddView(Country);

                DownloadLocations = new TextView(Context);
                DownloadLocations.Text = Context.GetString(Resource.String.NONINTERNALIZED__DOWNLOAD_LOCATIONS);
                DownloadLocations.SetTextColor(Color.Blue);
                var probabilityParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                probabilityParams.LeftMargin = 20;
                DownloadLocations.LayoutParameters = probabilityParams;
                formHolder.AddView(DownloadLocations);
                AddView(formHolder);

                DownloadLocations.Click += (src, ev) =>
                {
                    // Opens the country download screen and marks ConductSurveyActivity as the
                    // origin.
                    var intent = new Intent(Context, typeof(CountryListActivity));
                    Navigation.SetFrom(intent, "ConductSurveyActivity");
                    Context.StartActivity(intent);
                };

                Country.ItemSelected += (src, ev) =>
                {
                    var index = ev.Position;
                    // Position 0 is the prompt and is ignored; the bounds check covers a list
                    // changed by SetLookup. Only the status text changes here, not
                    // _selectedLocation.
                    if (index > 0 && index <= _lookups.Nationalities.Count)
                    {
                        var country = _lookups.Nationalities[index - 1];
                        SelectedLocationText.Text = Context.GetString(Resource.String.COMMON__SELECTED_LOCATION) + " : " + Answer.Text + ", " + country.Name;
                    }
                };

                // Created after the handlers that use it; they read it only when an event fires,
                // by which point it exists.
                SelectedLocationText = new TextView(Context);
                AddView(SelectedLocationText);

                if (!IsEditMode)
                {
                    Answer.RequestFocus();
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread with its own Realm, disposed in finally on every path; results
        /// go through CopyObject before that disposal.
        /// </summary>
        private void LoadLocations(string text)
        {
            Realm realm = null;
            try
            {
                realm = Realm.GetInstance(new RealmConfiguration("Realm.realm"));
                var locationsRes = _locationService.Search(realm, text, 20);
                if (locationsRes.IsTrue)
                {
                    // Locations is replaced before the UI post, and the names are captured in a
                    // local list so the adapter shows this search's names.
                    Locations = locationsRes.Value.Select(x => x.CopyObject()).ToList();
                    var names = Locations.Select(x => x.Name).ToList();
                    (_context as Activity).RunOnUiThread(() =>
                    {
                        Answer.Adapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item, names.ToArray());
                        Answer.ShowDropDown();
                    });
                }
                else
                {
                    (_context as Activity).RunOnUiThread(() =>
                    {
                        // The service's message is shown for 3000 ms when the search reports
                        // failure.
                        _dialog?.ShowError(locationsRes.Message, 3000);
                    });
                }

                _dialog?.HideLoading();

            }
            catch (Exception ev)
            {
                // Any exception, including one from opening the realm, is shown and the loading
                // indicator is hidden so it does not stay on screen.
                _dialog?.ShowError(ev.Message, 3000);
                _dialog?.HideLoading();
            }
            finally
            {
                realm?.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds _selectedLocation from the saved GeoName; Id.Value throws if the saved id is
        /// null.
        /// </summary>
        public override void SetAnswer(Answer answer)
        {
            base.SetAnswer(answer);
            if (answer.LocationValue != null)
            {
                _selectedLocation = new Core.Services.ViewModel.Location
                {
                    Id = answer.LocationValue.GeoName.Id.Value,
                    Name = answer.LocationValue.GeoName.Name,
                    CountryCode = answer.LocationValue.GeoName.CountryCode,
                    IsCountry = answer.LocationValue.GeoName.IsCountry
                };

                // Coordinates are optional; without them latitude and longitude keep their
                // defaults.
                if (answer.LocationValue.GeoName.Coordinate != null)
                {
                    _selectedLocation.Latitude = answer.LocationValue.GeoName.Coordinate.Lat;
                    _selectedLocation.Longitude = answer.LocationValue.GeoName.Coordinate.Lng;
                }

                Answer.Text = _selectedLocation.Name;
                if (!string.IsNullOrWhiteSpace(_selectedLocation.CountryCode) && _lookups != null)
                {
                    // FindIndex returns -1 for an unknown code, so SetSelection(0) lands on the
                    // prompt; a known code at index 4 selects position 5. The country is restored
                    // only if SetLookup ran first.
                    var index = _lookups.Nationalities.FindIndex(c => c.Id == _selectedLocation.CountryCode);
                    Country.Visibility = ViewStates.Visible;
                    Country.SetSelection(index + 1);
                }
            }
        }
        #endregion
    }
}
