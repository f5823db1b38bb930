/*
 * Shows the country list in a portrait-only screen and lets the user download a country's survey
 * data or erase its stored locations through an action sheet. The constructor takes its services
 * from Splat's locator and opens the Realm database, which OnCreate then hands to a new
 * CountryListViewModel. OnCreate subscribes to the view model's result streams. A done signal
 * reloads the list and hides the loading dialog, while a non-empty message or a lost connection
 * shows an alert. LoadCountries is the one path that reloads the view model, snapshots its
 * countries into _summaries and rebuilds the adapter, and OnResume and the menu actions wrap it in
 * a loading dialog.
 */
using System;
using Android.App;
using System.Collections.Generic;
using ReactiveUI.AndroidSupport;
using Footprints.Core.ViewModels;
using Splat;
using Footprints.Core;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using System.Reactive;
using Footprints.Android.Adapters;
using Android.Support.V7.Widget;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Util;
using Footprints.Core.Surveys;
using Footprints.Core.Services;
using System.Linq;
using ReactiveUI;
using Android.Content;
using Footprints.Core.Services.ViewModel;
using Newtonsoft.Json;
using Realms;


namespace Footprints.Android
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class CountryListActivity : ReactiveActionBarActivity<CountryListViewModel>
    {
        private IUserDialogs _dialog;
        /// <summary>
        /// Snapshot of the countries behind the current adapter. Click positions index into it, so
        /// it is replaced together with the adapter in LoadCountries.
        /// </summary>
        private List<MenaCountry> _summaries;
        private Sensors _sensors;
        private LocationService _locationService;
        private CountryRegistry _registry;
        /// <summary>
        /// Opened in the constructor and reopened after each removal, then passed again to the view
        /// model through SetRealm.
        /// </summary>
        private Realm _realm;
        
        public CountryListActivity()
        {
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _sensors = Locator.Current.GetService<Sensors>();
            _locationService = Locator.Current.GetService<LocationService>();
            _registry = Locator.Current.GetService<CountryRegistry>();

            // The realm must exist before OnCreate, because the view model built there takes it as
            // a constructor argument.
            LoadRealmDatabase();
        } 

        protected async override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.CountryList);
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.CountryListTitle);
            // The Up button shows only when the intent's navigation extra names HomeActivity or
            // ConductSurveyActivity.
            if (Navigation.IsFrom(Intent, "HomeActivity", "ConductSurveyActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            ViewModel = new CountryListViewModel(_locationService, _registry, _sensors, _realm);

            // After a refresh, the list is rebuilt by calling OnResume directly, which shows the
            // loading dialog again, reloads and then hides it.
            ViewModel.OnRefreshDone
                     .Where(x => x)
                     .Subscribe(x =>
                     {
                         _dialog?.HideLoading();
                         OnResume();
                     });
            ViewModel.OnDownloadDone
            .Where(x => x)
            .Subscribe(async(x) =>
            {
                await LoadCountries();
                _dialog?.HideLoading();
            });
            
            ViewModel.OnRefreshMessage
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    // Nulls are filtered out above, and an empty string carries no error, so only
                    // non-empty text hides the dialog and raises an alert.
                    if (x != "")
                    {
                        _dialog?.HideLoading();
                        _dialog?.Alert(x, GetString(Resource.String.TitleError), null);
                    }
                });
            ViewModel.OnDownloadMessage
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    if (x != "")
                    {
                        _dialog?.HideLoading();
                        _dialog?.Alert(x, GetString(Resource.String.TitleError), null);
                    }
                });
            ViewModel.OnNoConnection
                .Where(x => x)
                .Subscribe(x =>
                {
                    _dialog?.HideLoading();
                    _dialog?.Alert(GetString(Resource.String.TitleCheckInternetConnection), GetString(Resource.String.TitleOops), null);
                });
            // After locations are removed, the realm is reopened and given to the view model
            // before the reload, so the list is read through the new instance.
            ViewModel.OnRemoveDone
                .Where(x => x)
                .Subscribe(async (x) =>
                {
                    LoadRealmDatabase();
                    ViewModel.SetRealm(_realm);
                    await LoadCountries();
                    _dialog?.HideLoading();
                });
        }

        void List_ItemClick(object sender, global::Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            // e.Position lines up with _summaries because the adapter was built from that same
            // list.
            var country = this._summaries[e.Position];
            // The offered action depends on IsAvailable. False offers the survey download, and
            // true offers erasing that country's locations.
            _dialog?.ActionSheet(ConfigureNextChoice(country.Code, country.IsAvailable));
        }

        protected override async void OnResume()
        {
            base.OnResume();
            _dialog?.ShowLoading(GetString(Resource.String.TitleLoading));
            await LoadCountries();
            _dialog?.HideLoading();
        }

        private async Task LoadCountries()
        {
            await ViewModel.Load();
            // The derived collection is copied into a plain list, so later changes to
            // ViewModel.Countries reach the adapter only on the next LoadCountries call.
            var countries = this.ViewModel.Countries.CreateDerivedCollection(x => x);
            var list = countries.ToList();
            _summaries = new List<MenaCountry>(list);

            this.List.Adapter = new CountryListAdapter(
                this,
                _summaries);
            // LoadCountries runs on every resume and after each download or removal. Removing the
            // handler before adding it keeps exactly one subscription.
            List.ItemClick -= List_ItemClick;
            List.ItemClick += List_ItemClick;
            
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Taps do nothing while the activity is paused. LoadCountries reattaches the handler
            // when the activity resumes.
            this.List.ItemClick -= List_ItemClick;
        }

        public override bool OnCreateOptionsMenu(global::Android.Views.IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.home_options, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
        {
            if(item.ItemId == Resource.Id.action_search)
            {
                // The loading dialog stays up until OnRefreshDone, OnRefreshMessage or
                // OnNoConnection hides it.
                _dialog?.ShowLoading(GetString(Resource.String.TitleLoading));
                this.ViewModel.RefreshAsync.Execute(null).Subscribe();
            }
            else if(item.ItemId == Resource.Id.action_delete)
            {
                var config = new ConfirmConfig();
                config.Title = GetString(Resource.String.ConfirmRemove);
                config.Message = GetString(Resource.String.RemoveAllWarning);
                config.OkText = GetString(Resource.String.BtYes);
                config.CancelText = GetString(Resource.String.BtCancel);
                // The callback receives true when the user presses OK. Only then are all locations
                // removed, the list reloaded and a success toast shown for 3000 ms.
                config.OnConfirm = async y =>
                {
                    if (y)
                    {
                        _dialog?.ShowLoading(GetString(Resource.String.TitleLoading));


                        await ViewModel.RemoveAllLocationsAsync();
                        await LoadCountries();
                        _dialog?.HideLoading();
                        _dialog?.ShowSuccess("Locations removed", 3000);
                    }
                };

                _dialog?.Confirm(config);
            }
            else if(item.ItemId == global::Android.Resource.Id.Home)
            {
                this.Finish();
            }
            // The base result is returned for every item, including the ones handled above.
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            // Hides any loading dialog still showing and drops the reference, so later callbacks
            // that use _dialog?. do nothing.
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }


            base.OnDestroy();

        }

        /// <summary>
        /// isDownloaded receives the country's IsAvailable flag and decides which single option,
        /// besides Cancel, the sheet shows.
        /// </summary>
        private ActionSheetConfig ConfigureNextChoice(string countryCode, bool isDownloaded)
        {

            var actionSheet = new ActionSheetConfig();
            actionSheet.SetCancel(GetString(Resource.String.BtCancel));

            if (!isDownloaded)
            {
                var option = new ActionSheetOption(GetString(Resource.String.ConductSurvey), async () =>
                {
                    _dialog?.ShowLoading(GetString(Resource.String.TitleLoading));
                    // The loading dialog is hidden later by the OnDownloadDone or
                    // OnDownloadMessage subscription.
                    await ViewModel.DownloadAsync(countryCode);
                });
                actionSheet.Options.Add(option);
            }
            else
            {
                var option = new ActionSheetOption(GetString(Resource.String.EraseLocations), async () =>
                {
                    _dialog?.ShowLoading(GetString(Resource.String.TitleLoading));
                    await ViewModel.RemoveCountryLocationsAsync(countryCode);
                });
                actionSheet.Options.Add(option);
            }
            return actionSheet;
        }

        private void LoadRealmDatabase()
        {
            // Each call gets an instance for the same "Realm.realm" configuration, so reopening
            // reads the same database file.
            var realmConfig = new RealmConfiguration("Realm.realm");
            _realm = Realm.GetInstance(realmConfig);
        }

        public global::Android.Widget.ListView List { get; set; }
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
    }
}
