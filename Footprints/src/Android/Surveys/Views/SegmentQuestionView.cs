/*
 * Implements a survey question that asks whether a trip segment is new and, if so, collects a
 * start and an end location. Each side has a text box with a search button and a country spinner.
 * The search runs a Realm-backed location lookup on a worker thread and fills the box's dropdown
 * on the UI thread. The spinner's positions are offset by one from the lookup's Nationalities
 * because position 0 holds a placeholder. Picking a dropdown entry, restoring a saved answer or
 * reading StartLocation or EndLocation sets that side's selected location. Constructors run Start
 * and then Initialize, and SetLookup must follow Initialize because it replaces the spinner
 * adapters Initialize creates.
 */
namespace Footprints.Android.Surveys.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Acr.UserDialogs;

    using global::Android.App;
    using global::Android.Content;
    using global::Android.Graphics;
    using global::Android.OS;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;

    using Footprints.Core;
    using Footprints.Core.Services;
    using Footprints.Core.Services.ViewModel;

    using Realms;

    using Locator = Splat.Locator;
    using Location = Footprints.Core.Services.ViewModel.Location;
    using Nationality = Footprints.Payload.REST.Nationality;
    using Splat;

    public class SegmentQuestionView : QuestionView
    {
        public const int QuestionTypeId = 14;

        /// <summary>
        /// Resolved from Splat's locator in Start; used for searches, for restoring saved locations
        /// and for converting view-model locations to REST payload locations.
        /// </summary>
        LocationService _locationService;

        /// <summary>
        /// Null until SetLookup; the country spinners and their selection handlers read
        /// Nationalities from it, with spinner position p mapping to Nationalities[p - 1].
        /// </summary>
        Footprints.Payload.REST.Lookup _lookups;

        public RelativeLayout StartLayout { get; set; }

        public AutoCompleteTextView AnswerStart { get; set; }

        public ImageButton SearchStart { get; set; }

        public Spinner StartCountry { get; set; }

        /// <summary>
        /// Spinner items: index 0 is the localized placeholder, then each Nationality name in
        /// lookup order; this offset is what every position-to-Nationality conversion subtracts.
        /// </summary>
        public List<string> _countries { get; set; }

        /// <summary>
        /// Replaced wholesale by each start search on a worker thread; the item-click handler looks
        /// clicked names up here.
        /// </summary>
        private List<Location> StartLocations;

        /// <summary>
        /// Chosen start location, set by a dropdown pick, by SetAnswer or by the StartLocation
        /// getter itself; an Id of 0 makes the getter try an exact name-and-country match before
        /// using it.
        /// </summary>
        Location _selectedStartLocation;

        public RelativeLayout EndLayout { get; set; }

        public AutoCompleteTextView AnswerEnd { get; set; }

        public ImageButton SearchEnd { get; set; }

        public TextView DownloadLocations { get; set; }

        public Spinner EndCountry { get; set; }

        private List<Location> EndLocations;

        Location _selectedEndLocation;
        /// <summary>
        /// Resolved in Start and may be null; every loading and error call checks it first.
        /// </summary>
        IUserDialogs _dialog;

        public RadioGroup Choices { get; set; }

        public RadioButton True { get; set; }

        public RadioButton False { get; set; }

        /// <summary>
        /// Opened in Initialize on the thread that builds the view; only the StartLocation and
        /// EndLocation getters search with it, while background searches open their own instance.
        /// </summary>
        Realm _realm;

        /// <summary>
        /// Must be an Activity: background searches cast it to post UI updates with RunOnUiThread.
        /// </summary>
        Context _context;

        public TextView SelectedStartLocationText { get; set; }

        public TextView SelectedEndLocationText { get; set; }


        /// <summary>
        /// A call of new SegmentQuestionView(context) binds here rather than to the overload with
        /// the optional flag, since C# prefers a candidate needing no default arguments; this one
        /// leaves IsEditMode untouched.
        /// </summary>
        public SegmentQuestionView(Context context)
            : base(context)
        {
            this.Start(context);
            this.Initialize();
        }

        public SegmentQuestionView(Context context, bool isEditMode = false)
            : base(context)
        {
            // Edit mode only changes whether choosing Yes moves focus to the start box.
            this.IsEditMode = isEditMode;
            this.Start(context);
            this.Initialize();
        }

        public SegmentQuestionView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Start(context);
            this.Initialize();
        }

        public SegmentQuestionView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            this.Start(context);
            this.Initialize();
        }

        /// <summary>
        /// Start must run before Initialize: it creates the empty location and country lists that
        /// Initialize turns into spinner adapters, and it resolves the services the handlers use.
        /// Nothing in it is awaited, so it completes synchronously.
        /// </summary>
        private async void Start(Context context)
        {
            this._locationService = Locator.Current.GetService<LocationService>();
            this.StartLocations = new List<Location>();
            this.EndLocations = new List<Location>();

            _context = context;

            // Empty until SetLookup, so spinners built in Initialize start with no items.
            this._countries = new List<string>();


            this._dialog = Locator.Current.GetService<IUserDialogs>();
        }

        /// <summary>
        /// Rebuilds the country list with the placeholder at index 0 and gives both spinners fresh
        /// adapters, which resets their selection. It dereferences StartCountry and EndCountry, so
        /// it works only after Initialize, and lookups must be non-null.
        /// </summary>
        public void SetLookup(Footprints.Payload.REST.Lookup lookups)
        {
            this._lookups = lookups;

            this._countries = this._lookups.Nationalities
                .Select(c => c.Name)
                .ToList();

            this._countries.Insert(0, this.Context.GetString(Resource.String.Select));
            this.StartCountry.Adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item, this._countries.ToArray());
            this.EndCountry.Adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item, this._countries.ToArray());
        }

        /// <summary>
        /// Builds the whole widget tree and wires its handlers; everything but the Yes/No group is
        /// created Gone and appears only when Yes is checked. When called from a constructor
        /// _lookups is still null, so the country block below is skipped and the spinners start
        /// empty until SetLookup.
        /// </summary>
        public void Initialize()
        {
            base.Initialize();

            // This instance stays open for the view's life and belongs to the thread running
            // Initialize; background searches cannot share it because a Realm instance is confined
            // to the thread that opened it.
            var config = new RealmConfiguration("Realm.realm");
            this._realm = Realm.GetInstance(config);

            // The prompt text is added inside the RadioGroup itself, ahead of the Yes and No
            // buttons.
            var question = new TextView(this.Context);
            question.Text = this.Context.GetString(Resource.String.NewTrip);
            this.Choices = new RadioGroup(this.Context);
            this.Choices.Orientation = Orientation.Horizontal;

            this.True = new RadioButton(this.Context);
            this.True.Text = this.Context.GetString(Resource.String.Yes);
            this.False = new RadioButton(this.Context);
            this.False.Text = this.Context.GetString(Resource.String.No);

            this.Choices.AddView(question);
            this.Choices.AddView(this.True);
            this.Choices.AddView(this.False);

            // Yes shows every location control; the handler refers to SelectedStartLocationText
            // and other views created further down, which works because it only runs after
            // Initialize returns.
            this.True.CheckedChange += (src, ev) =>
                {
                    if (ev.IsChecked)
                    {
                        AnswerStart.Visibility = ViewStates.Visible;
                        StartCountry.Visibility = ViewStates.Visible;
                        this.SearchStart.Visibility = ViewStates.Visible;
                        this.StartLayout.Visibility = ViewStates.Visible;

                        this.AnswerEnd.Visibility = ViewStates.Visible;
                        this.EndCountry.Visibility = ViewStates.Visible;
                        this.SearchEnd.Visibility = ViewStates.Visible;
                        this.EndLayout.Visibility = ViewStates.Visible;
                        this.DownloadLocations.Visibility = ViewStates.Visible;
                        this.SelectedStartLocationText.Visibility = ViewStates.Visible;
                        this.SelectedEndLocationText.Visibility = ViewStates.Visible;

                        if (!this.IsEditMode)
                        {
                            this.AnswerStart.RequestFocus();
                        }
                    }
                };

            // No hides the same controls the Yes handler shows but keeps their text and
            // selections, so StartLocation and EndLocation still read whatever was entered before.
            this.False.CheckedChange += (src, ev) =>
                {
                    if (ev.IsChecked)
                    {
                        AnswerStart.Visibility = ViewStates.Gone;
                        this.AnswerEnd.Visibility = ViewStates.Gone;

                        this.SearchStart.Visibility = ViewStates.Gone;
                        this.StartLayout.Visibility = ViewStates.Gone;

                        this.DownloadLocations.Visibility = ViewStates.Gone;
                        this.StartCountry.Visibility = ViewStates.Gone;
                        this.EndCountry.Visibility = ViewStates.Gone;
                        this.SearchEnd.Visibility = ViewStates.Gone;
                        this.EndLayout.Visibility = ViewStates.Gone;

                        this.SelectedStartLocationText.Visibility = ViewStates.Gone;
                        this.SelectedEndLocationText.Visibility = ViewStates.Gone;
                    }
                };

            this.AddView(this.Choices);

            this.StartLayout = new RelativeLayout(this.Context);
            this.StartLayout.LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

            this.AnswerStart = new AutoCompleteTextView(this.Context)
                              {
                                  LayoutParameters =
                                      new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent)
                              };
            this.AnswerStart.SetHint(Resource.String.Location_Hint);
            this.AnswerStart.Visibility = ViewStates.Gone;
            this.StartLayout.AddView(this.AnswerStart);

            // Only runs if _lookups was already set, such as on a repeat call after SetLookup; it
            // rebuilds the placeholder-first list used for the StartCountry adapter below.
            if (this._lookups != null)
            {
                this._countries = this._lookups.Nationalities
                    .Select(m => m.Name)
                    .ToList();
                this._countries.Insert(0, this.Context.GetString(Resource.String.Select));
            }

            this.SearchStart = new ImageButton(this.Context);
            this.SearchStart.Visibility = ViewStates.Gone;
            this.SearchStart.SetImageResource(Resource.Drawable.ic_action_search);
            var paramsDate1 = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            paramsDate1.AddRule(LayoutRules.AlignParentRight);
            paramsDate1.AddRule(LayoutRules.RightOf, AnswerStart.Id);

            this.SearchStart.LayoutParameters = paramsDate1;
            this.StartLayout.AddView(this.SearchStart);

            // The loading dialog is shown on the UI thread, then the search runs on a pool thread;
            // LoadStartLocations hides the dialog itself on both success and failure.
            this.SearchStart.Click += (src, ev) =>
            {
                if (this._dialog != null)
                {
                    this._dialog.ShowLoading(this.Context.GetString(Resource.String.LoadingText));
                }

                ThreadPool.QueueUserWorkItem(
                    o =>
                    {
                        // AnswerStart.Text is read when the work item runs, not at the moment of
                        // the click.
                        this.LoadStartLocations(AnswerStart.Text);
                    });
            };

            this.AddView(this.StartLayout);

            this.StartCountry = new Spinner(this.Context);
            this.StartCountry.Adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item, this._countries.ToArray());
            this.StartCountry.Visibility = ViewStates.Gone;
            this.AddView(this.StartCountry);

            LinearLayout downloadLayout = new LinearLayout(this.Context);
            downloadLayout.Orientation = Orientation.Horizontal;
            LinearLayout.LayoutParams downloadLayoutParams = new LinearLayout.LayoutParams(
                LayoutParams.WrapContent,
                LayoutParams.WrapContent);
            downloadLayout.LayoutParameters = downloadLayoutParams;

            this.DownloadLocations = new TextView(this.Context);
            this.DownloadLocations.Text = this.Context.GetString(Resource.String.GetLocations);
            this.DownloadLocations.SetTextColor(Color.Blue);
            this.DownloadLocations.Visibility = ViewStates.Gone;

            LinearLayout.LayoutParams downloadTVLayoutParams = new LinearLayout.LayoutParams(
                LayoutParams.WrapContent,
                LayoutParams.WrapContent);
            downloadTVLayoutParams.LeftMargin = 20;
            this.DownloadLocations.LayoutParameters = downloadTVLayoutParams;
            downloadLayout.AddView(this.DownloadLocations);
            this.AddView(downloadLayout);

            // Opens the country list screen, tagging the intent with ConductSurveyActivity as its
            // origin through Navigation.SetFrom.
            this.DownloadLocations.Click += (src, ev) =>
            {
                Intent intent = new Intent(this.Context, typeof(CountryListActivity));
                Navigation.SetFrom(intent, nameof(ConductSurveyActivity));
                this.Context.StartActivity(intent);
            };

            // Position 0 is the placeholder and is ignored; the upper bound keeps position - 1
            // inside Nationalities. With five nationalities, position 3 picks Nationalities[2] and
            // the label becomes the localized prefix, " : ", the typed start text, ", " and that
            // country's name.
            this.StartCountry.ItemSelected += (src, ev) =>
            {
                var ix = ev.Position;
                if ((ix > 0) && (ix <= this._lookups.Nationalities.Count))
                {
                    Nationality selected = this._lookups.Nationalities[ix - 1];
                    this.SelectedStartLocationText.Text = this.Context.GetString(Resource.String.SelectedLocation) + " : "
                           + AnswerStart.Text + ", " + selected.Name;
                }
            };

            this.SelectedStartLocationText = new TextView(this.Context);
            this.AddView(this.SelectedStartLocationText);

            this.EndLayout = new RelativeLayout(this.Context);
            this.EndLayout.LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

            this.AnswerEnd = new AutoCompleteTextView(this.Context)
                               {
                                   LayoutParameters =
                                       new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent)
                               };
            this.AnswerEnd.SetHint(Resource.String.End_location_hint);
            this.AnswerEnd.Visibility = ViewStates.Gone;
            this.EndLayout.AddView(this.AnswerEnd);

            // Picks from the dropdowns are resolved by name against the lists the last search
            // filled.
            AnswerStart.ItemClick += AnswerStart_ItemClick;
            AnswerEnd.ItemClick += AnswerEnd_ItemClick;

            this.SearchEnd = new ImageButton(this.Context);
            this.SearchEnd.Visibility = ViewStates.Gone;
            this.SearchEnd.SetImageResource(Resource.Drawable.ic_action_search);
            var paramsDate2 = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            paramsDate2.AddRule(LayoutRules.AlignParentRight);
            paramsDate2.AddRule(LayoutRules.RightOf, AnswerEnd.Id);

            this.SearchEnd.LayoutParameters = paramsDate2;
            this.EndLayout.AddView(this.SearchEnd);

            // Same flow as SearchStart for the end side: loading dialog now, LoadEndLocations on a
            // pool thread.
            this.SearchEnd.Click += (src, ev) =>
            {
                if (this._dialog != null)
                {
                    this._dialog.ShowLoading(this.Context.GetString(Resource.String.LoadingText));
                }

                ThreadPool.QueueUserWorkItem(
                    o =>
                    {
                        this.LoadEndLocations(AnswerEnd.Text);
                    });
            };

            this.AddView(this.EndLayout);

            this.EndCountry = new Spinner(this.Context);
            this.EndCountry.Adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item, this._countries.ToArray());
            this.EndCountry.Visibility = ViewStates.Gone;
            this.AddView(this.EndCountry);

            // Mirrors the start spinner: skips the placeholder, maps position p to Nationalities[p
            // - 1], and labels the typed end text with that country.
            this.EndCountry.ItemSelected += (src, ev) =>
            {
                var ix = ev.Position;
                if ((ix > 0) && (ix <= this._lookups.Nationalities.Count))
                {
                    Nationality selected = this._lookups.Nationalities[ix - 1];
                    this.SelectedEndLocationText.Text = this.Context.GetString(Resource.String.SelectedLocation) + " : "
                           + AnswerEnd.Text + ", " + selected.Name;
                }
            };

            this.SelectedEndLocationText = new TextView(this.Context);
            this.AddView(this.SelectedEndLocationText);
        }

        private void AnswerEnd_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // A null adapter or item gives a null name; FindIndex then returns the first location
            // whose Name equals it, and with duplicate names the earliest match wins.
            var name = this.AnswerEnd.Adapter?.GetItem(e.Position)?.ToString();
            var ix = this.EndLocations.FindIndex(x => x.Name == name);

            // The dropdown may be filtered, so the clicked name is looked up in EndLocations to
            // pick the matching location.
            if (ix >= 0 && ix < this.EndLocations.Count)
            {
                this._selectedEndLocation = this.EndLocations[ix];
                this.AnswerEnd.Text = this._selectedEndLocation.Name;
                this.SelectedEndLocationText.Text = this.Context.GetString(Resource.String.SelectedLocation) + " : " + this._selectedEndLocation.Name;
            }
        }

        private void AnswerStart_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // As on the end side, a duplicate name resolves to its first occurrence in
            // StartLocations.
            var name = this.AnswerStart.Adapter?.GetItem(e.Position)?.ToString();
            var ix = this.StartLocations.FindIndex(x => x.Name == name);

            // The dropdown may be filtered, so the clicked name is looked up in StartLocations
            // rather than using the position; the bound check covers a list replaced by a newer
            // search.
            if (ix >= 0 && ix < this.StartLocations.Count)
            {
                this._selectedStartLocation = this.StartLocations[ix];
                this.AnswerStart.Text = this._selectedStartLocation.Name;
                this.SelectedStartLocationText.Text = this.Context.GetString(Resource.String.SelectedLocation)
                                                      + " : " + this._selectedStartLocation.Name;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It opens a private Realm instance because the view's
        /// _realm belongs to the UI thread, searches for the text, and replaces StartLocations with
        /// the results before handing only the names to the UI thread.
        /// </summary>
        private void LoadStartLocations(string text)
        {
            Realm localRealm = null;

            try
            {
                localRealm = Realm.GetInstance(new RealmConfiguration("Realm.realm"));
                var locationsRes = this._locationService.Search(localRealm, text, 20);

                if (locationsRes.IsTrue)
                {
                    // Results are turned into a List through CopyObject while localRealm is still
                    // open; the finally block disposes that instance afterwards.
                    this.StartLocations = locationsRes.Value.Select(
                        x => x.CopyObject()).ToList();

                    // Only plain strings are captured by the UI-thread lambda below.
                    var names = this.StartLocations.Select(x => x.Name).ToList();

                    (this._context as Activity).RunOnUiThread(() =>
                    {
                        // Adapter changes and ShowDropDown must happen on the UI thread, hence
                        // RunOnUiThread; a new adapter per search replaces the earlier entries.
                        this.AnswerStart.Adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item, names.ToArray());
                        this.AnswerStart.ShowDropDown();
                    });
                }
                else
                {
                    (this._context as Activity).RunOnUiThread(() =>
                    {
                        if (this._dialog != null)
                        {
                            this._dialog.ShowError(locationsRes.Message);
                        }
                    });
                }

                // Runs after either branch, so the loading indicator is dismissed whether the
                // search found results or reported an error.
                if (this._dialog != null)
                {
                    this._dialog.HideLoading();
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening the Realm, searching or posting to the UI thread ends
                // here with its message shown and the loading indicator hidden; nothing is
                // rethrown.
                if (this._dialog != null)
                {
                    this._dialog.ShowError(ex.Message);
                    this._dialog.HideLoading();
                }
            }
            finally
            {
                // Disposes the worker's Realm whether the search succeeded or threw; the variable
                // is still null when GetInstance itself failed.
                localRealm?.Dispose();
            }
        }

        /// <summary>
        /// End-side counterpart of LoadStartLocations, with the same worker-thread Realm, result
        /// list replacement, UI-thread adapter update and dialog handling.
        /// </summary>
        private void LoadEndLocations(string text)
        {
            Realm localRealm = null;

            try
            {
                localRealm = Realm.GetInstance(new RealmConfiguration("Realm.realm"));

                var locationsRes = this._locationService.Search(localRealm, text, 20);

                if (locationsRes.IsTrue)
                {
                    this.EndLocations = locationsRes.Value.Select(
                        x => x.CopyObject()).ToList();

                    var names = this.EndLocations.Select(x => x.Name).ToList();

                    (this._context as Activity).RunOnUiThread(() =>
                    {
                        this.AnswerEnd.Adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item, names.ToArray());
                        this.AnswerEnd.ShowDropDown();
                    });
                }
                else
                {
                    if (this._dialog != null)
                    {
                        this._dialog.ShowError(locationsRes.Message);
                    }
                }

                if (this._dialog != null)
                {
                    this._dialog.HideLoading();
                }
            }
            catch (Exception ex)
            {
                if (this._dialog != null)
                {
                    this._dialog.ShowError(ex.Message);
                    this._dialog.HideLoading();
                }
            }
            finally
            {
                localRealm?.Dispose();
            }
        }

        /// <summary>
        /// Restores a saved answer after the base handling. Each side is restored only when its
        /// location is present: GetLocation turns the payload into a view-model location and the
        /// text box shows its name. With a country code and loaded lookups, the spinner is made
        /// visible and moved to the matching country.
        /// </summary>
        public override void SetAnswer(Footprints.Payload.Answer answer)
        {
            base.SetAnswer(answer);

            if (answer.SegmentStartLocation != null)
            {
                var model = answer.SegmentStartLocation;

                this._selectedStartLocation = this._locationService.GetLocation(model);
                this.AnswerStart.Text = this._selectedStartLocation.Name;

                if (!string.IsNullOrWhiteSpace(this._selectedStartLocation.CountryCode))
                {
                    if (this._lookups != null)
                    {
                        var ix = this._lookups.Nationalities.FindIndex(c => c.Id == this._selectedStartLocation.CountryCode);
                        this.StartCountry.Visibility = ViewStates.Visible;
                        // FindIndex gives -1 when no Nationality's Id equals the code, so the +1
                        // lands on the placeholder at position 0; a match at index 4 selects
                        // position 5.
                        this.StartCountry.SetSelection(ix + 1);
                    }
                }
            }

            if (answer.SegmentEndLocation != null)
            {
                var model = answer.SegmentEndLocation;

                this._selectedEndLocation = this._locationService.GetLocation(model);
                this.AnswerEnd.Text = this._selectedEndLocation.Name;

                if (!string.IsNullOrWhiteSpace(this._selectedEndLocation.CountryCode))
                {
                    if (this._lookups != null)
                    {
                        var ix = this._lookups.Nationalities.FindIndex(c => c.Id == this._selectedEndLocation.CountryCode);
                        this.EndCountry.Visibility = ViewStates.Visible;
                        this.EndCountry.SetSelection(ix + 1);
                    }
                }
            }

            // A null BooleanValue leaves both buttons unchecked. Checking a button fires its
            // CheckedChange handler, so restoring true also shows the location controls.
            this.True.Checked = answer.BooleanValue == true;
            this.False.Checked = answer.BooleanValue == false;
        }

        /// <summary>
        /// Tri-state reading of the Yes/No group: true for Yes, false for No, null when neither is
        /// checked.
        /// </summary>
        public bool? AddNewPart
        {
            get
            {
                if (this.True.Checked)
                {
                    return true;
                }

                if (this.False.Checked)
                {
                    return false;
                }

                return null;
            }
        }

        /// <summary>
        /// Builds the REST start location, trying in order: an exact search when text is entered, a
        /// country is chosen and the selection is absent or has Id 0; then the current selection;
        /// then a new unsaved Location from the typed text and chosen country; otherwise null.
        /// Reading it can replace _selectedStartLocation, so it has side effects.
        /// </summary>
        public Footprints.Payload.REST.Location StartLocation
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.AnswerStart.Text))
                {
                    if ((((this._selectedStartLocation != null)
                            ? this._selectedStartLocation.Id
                            : 0) == 0) && (this.StartCountry.SelectedItemPosition > 0))
                    {
                        Nationality selected = this._lookups.Nationalities.ElementAt(
                            this.StartCountry.SelectedItemPosition - 1);

                        // Searches the view's _realm, so this getter must be read on the thread
                        // that ran Initialize; only the first match is used.
                        var locationRes = this._locationService.SearchExact(
                            this._realm,
                            this.AnswerStart.Text,
                            selected.Id,
                            20);

                        // With no exact match, control falls through to the later branches, which
                        // may still return the old selection whose Id is 0.
                        if (locationRes.IsTrue && locationRes.Value.Count >= 1)
                        {
                            this._selectedStartLocation = locationRes.Value.First();

                            return this._locationService.GetRestLocation(this._selectedStartLocation);
                        }
                    }
                }

                if (this._selectedStartLocation != null)
                {
                    return this._locationService.GetRestLocation(this._selectedStartLocation);
                }

                // Reached only when nothing is selected; the result carries the typed name,
                // possibly empty, and the chosen country's Id as CountryCode. Spinner position 2,
                // for example, uses Nationalities[1].
                if (this.StartCountry.SelectedItemPosition > 0)
                {
                    if (this._lookups != null)
                    {
                        Nationality selected =
                            this._lookups.Nationalities.ElementAt(this.StartCountry.SelectedItemPosition - 1);

                        var newLocation = new Location() { Name = this.AnswerStart.Text, CountryCode = selected.Id };

                        return this._locationService.GetRestLocation(newLocation);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same decision order as StartLocation, applied to the end text box, the end spinner and
        /// _selectedEndLocation, and it can likewise replace the stored selection.
        /// </summary>
        public Footprints.Payload.REST.Location EndLocation
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.AnswerEnd.Text))
                {
                    if ((((this._selectedEndLocation != null) ? this._selectedEndLocation.Id : 0) == 0)
                        && (this.EndCountry.SelectedItemPosition > 0))
                    {
                        Nationality selected = this._lookups.Nationalities.ElementAt(
                            this.EndCountry.SelectedItemPosition - 1);

                        var locationRes = this._locationService.SearchExact(
                            this._realm,
                            this.AnswerEnd.Text,
                            selected.Id,
                            20);

                        if (locationRes.IsTrue && locationRes.Value.Count >= 1)
                        {
                            this._selectedEndLocation = locationRes.Value.First();

                            return this._locationService.GetRestLocation(this._selectedEndLocation);
                        }
                    }
                }

                if (this._selectedEndLocation != null)
                {
                    return this._locationService.GetRestLocation(this._selectedEndLocation);
                }

                // Position p again maps to Nationalities[p - 1]; with the placeholder at position
                // 0 this branch is skipped and the getter returns null.
                if (this.EndCountry.SelectedItemPosition > 0)
                {
                    if (this._lookups != null)
                    {
                        Nationality selected = this._lookups.Nationalities.ElementAt(this.EndCountry.SelectedItemPosition - 1);

                        var newLocation = new Location() { Name = this.AnswerEnd.Text, CountryCode = selected.Id };

                        return this._locationService.GetRestLocation(newLocation);
                    }
                }

                return null;
            }
        }
    }
}
