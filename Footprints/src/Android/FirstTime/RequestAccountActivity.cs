/*
 * Portrait screen where a new user fills in a registration form and submits it through
 * RequestAccountViewModel. OnCreate first checks connectivity; when offline it shows an alert,
 * hides the submit button and leaves the form unbound. When online it creates the view model and
 * validator, loads lookups, binds the fields, fills the organization and country spinners and
 * attaches validation. The submit click validates, checks server access again and runs the view
 * model command. Two subscriptions react to the outcome, either opening login on success or
 * showing an alert with the returned message.
 */
using System;
using System.Linq;
using ReactiveUI;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Footprints.Core;
using Footprints.Core.Services;
using Footprints.Core.ViewModels;
using Acr.UserDialogs;
using Android.Support.V7.Widget;
using ReactiveUI.AndroidSupport;
using Splat;
using System.Reactive.Linq;
using Android.Net;

namespace Footprints.Android.FirstTime
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class RequestAccountActivity : ReactiveActionBarActivity<RequestAccountViewModel>
    {
        /// <summary>
        /// These services are looked up once from the Splat locator, when the activity object is
        /// created.
        /// </summary>
        private IUserDialogs _dialog = Locator.Current.GetService<IUserDialogs>();
        private LookupService _lookupService = Locator.Current.GetService<LookupService>();
        private Sensors _sensors = Locator.Current.GetService<Sensors>();

        /// <summary>
        /// Set by GetLookupsAsync in OnCreate; the spinners and both ItemSelected handlers index
        /// into its Organizations and Nationalities lists.
        /// </summary>
        private Footprints.Payload.REST.Lookup _lookups;

        #region Widgets

        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        public EditText FirstName { get; set; }
        public EditText LastName { get; set; }
        public EditText Email { get; set; }
        public EditText Password { get; set; }
        public EditText ConfirmPassword { get; set; }
        public EditText PhoneNumber { get; set; }
        public Spinner AssociatedOrganization { get; set; }
        public EditText IntendedUse { get; set; }
        public Spinner Country { get; set; }
        public EditText Role { get; set; }
        public EditText ResearchPurpose { get; set; }
        public Button RequestAccount { get; set; }

        #endregion

        private Validation _validation;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.RequestAccount);
            // Must run before the Toolbar and widget properties are used below, since this call
            // fills them from the inflated layout.
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = Resources.GetString(Resource.String.RequestAccountActivity_title);

            // The Up arrow appears only when Navigation.IsFrom reports the intent as coming from
            // HomeActivity or LoginActivity; pressing it simply finishes this activity.
            if (Navigation.IsFrom(Intent, "HomeActivity", "LoginActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            var connectivity = await _sensors.GetConnectivityAsync();
            // When offline the method returns before ViewModel, validation and bindings exist, so
            // the form is shown with nothing wired to it.
            if (!connectivity.Value.IsConnected)
            {
                _dialog?.Alert(GetString(Resource.String.MobileLogin_connectivity_error), (string)null, (string)null);
                RequestAccount.Visibility = ViewStates.Gone;
                return;
            }

            Window.SetSoftInputMode(SoftInput.StateHidden);

            ViewModel = new RequestAccountViewModel();

            _validation = new Validation(this);

            // Lookups must be loaded before BindView, which builds both spinner adapters from
            // them.
            _lookups = await _lookupService.GetLookupsAsync(false);

            BindView();
            WireUpValidation();

            // An invalid form returns before the loading dialog is shown. Connectivity is checked
            // again at click time, this time using IsOK, a separate flag from the IsConnected
            // value checked on load.
            RequestAccount.Click += async (src, ev) =>
            {
                if (!_validation.IsValid())
                {
                    return;
                }

                _dialog?.ShowLoading(GetString(Resource.String.request_account));

                var connectivityResult = await _sensors.GetConnectivityAsync();
                var canAccessServer = connectivityResult.Value.IsOK;
                if (canAccessServer)
                {
                    // The loading dialog stays up after the command runs; the subscriptions below
                    // hide it on success or when a non-empty message arrives.
                    await ViewModel.RequestAccountAsync.Execute();
                }
                else
                {
                    _dialog?.HideLoading();
                    _dialog?.Alert(GetString(Resource.String.MobileLogin_connectivity_error), GetString(Resource.String.no_internet), (string)null);
                }
            };

            // Fires only once OnRequestAccountDone turns true; this activity is not finished when
            // LoginActivity is started.
            ViewModel.WhenAnyValue(x => x.OnRequestAccountDone).Where(x => x)
                .Subscribe((done) =>
                {
                    _dialog?.HideLoading();
                    _dialog?.ShowSuccess("You successfully registered.\r\n You will receive confirmation email soon.", 3000);
                    StartActivity(new Intent(this, typeof(LoginActivity)));
                });

            // Null and empty messages are both ignored, so only a non-empty message hides the
            // loading dialog and shows the failure alert.
            ViewModel.WhenAnyValue(x => x.OnRegistrationMessage)
                .Where(x => x != null)
                .Subscribe((message) =>
                {
                    if (message != "")
                    {
                        _dialog?.HideLoading();
                        _dialog?.Alert(message, GetString(Resource.String.unsuccessful_registration), (string)null);
                    }
                });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Hides any loading dialog still showing and clears the field, so the ?. calls in any
        /// later callback then do nothing.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Text fields are two-way bound to view model properties of the same name. The spinners
        /// are not bound; their ItemSelected handlers push the chosen lookup Id to the view model
        /// instead.
        /// </summary>
        private void BindView()
        {
            this.Bind(ViewModel, x => x.FirstName, x => x.FirstName.Text);
            this.Bind(ViewModel, x => x.LastName, x => x.LastName.Text);
            this.Bind(ViewModel, x => x.Email, x => x.Email.Text);
            this.Bind(ViewModel, x => x.Password, x => x.Password.Text);
            this.Bind(ViewModel, x => x.ConfirmPassword, x => x.ConfirmPassword.Text);
            this.Bind(ViewModel, x => x.PhoneNumber, x => x.PhoneNumber.Text);

            // Spinner entries follow the order of _lookups.Organizations, which lets the handler
            // use e.Position directly as an index into that list.
            ArrayAdapter<string> orgAdapter = new ArrayAdapter<string>(this, Resource.Layout.simple_spinner_item, _lookups.Organizations.Select(x => x.Name).ToArray());
            this.AssociatedOrganization.Adapter = orgAdapter;
            this.AssociatedOrganization.ItemSelected += AssociatedOrganization_ItemSelected;

            ArrayAdapter<string> countryAdapter = new ArrayAdapter<string>(this, Resource.Layout.simple_spinner_item, _lookups.Nationalities.Select(x => x.Name).ToArray());
            this.Country.Adapter = countryAdapter;
            this.Country.ItemSelected += Country_ItemSelected;

            this.Bind(ViewModel, x => x.IntendedUse, x => x.IntendedUse.Text);
            this.Bind(ViewModel, x => x.Role, x => x.Role.Text);
            this.Bind(ViewModel, x => x.ResearchPurpose, x => x.ResearchPurpose.Text);
        }

        private void AssociatedOrganization_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The position maps straight into Organizations because the adapter was built from the
            // same list in the same order; a null entry leaves the previous choice in place.
            var organization = _lookups.Organizations[e.Position];
            if (organization != null)
            {
                ViewModel.AssociatedOrganization = organization.Id;
            }
        }

        /// <summary>
        /// Each required field is checked again on every text change and every focus change.
        /// IntendedUse, ResearchPurpose and the two spinners get no rule.
        /// </summary>
        private void WireUpValidation()
        {
            _validation.AddRequiredValidation(FirstName, Resource.String._ValidationMessages_FirstName);
            FirstName.TextChanged += _validation.View_TextChanged;
            FirstName.FocusChange += _validation.View_FocusChange;

            _validation.AddRequiredValidation(LastName, Resource.String._ValidationMessages_LastName);
            LastName.TextChanged += _validation.View_TextChanged;
            LastName.FocusChange += _validation.View_FocusChange;

            _validation.AddRequiredValidation(Email, Resource.String._ValidationMessages_Email);
            Email.TextChanged += _validation.View_TextChanged;
            Email.FocusChange += _validation.View_FocusChange;

            _validation.AddRequiredValidation(Password, Resource.String._ValidationMessages_Password);
            Password.TextChanged += _validation.View_TextChanged;
            Password.FocusChange += _validation.View_FocusChange;

            _validation.AddRequiredValidation(ConfirmPassword, Resource.String._ValidationMessages_ConfirmPassword);
            ConfirmPassword.TextChanged += _validation.View_TextChanged;
            ConfirmPassword.FocusChange += _validation.View_FocusChange;

            // The lambda reads Password.Text when the check runs, so later edits to Password are
            // still compared; ConfirmPassword carries both the required rule and this match rule.
            Func<EditText, bool> validatePassword = x => x.Text == this.Password.Text;
            _validation.AddValidation(ConfirmPassword, validatePassword, GetString(Resource.String.password_not_the_same));

            _validation.AddRequiredValidation(PhoneNumber, Resource.String._ValidationMessages_Phone);
            PhoneNumber.TextChanged += _validation.View_TextChanged;
            PhoneNumber.FocusChange += _validation.View_FocusChange;

            _validation.AddRequiredValidation(Role, Resource.String._ValidationMessages_Role);
            Role.TextChanged += _validation.View_TextChanged;
            Role.FocusChange += _validation.View_FocusChange;
        }

        private void Country_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Same mapping as the organization handler, applied to Nationalities; the chosen
            // entry's Id is stored as CountryCode.
            var country = _lookups.Nationalities[e.Position];
            if (country != null)
            {
                ViewModel.CountryCode = country.Id;
            }
        }
    }
}
