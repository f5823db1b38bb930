/*
 * Android login screen that binds four text fields to a LoginViewModel, validates them, and opens
 * other activities when the view model signals. The constructor builds the view model from
 * services resolved through Splat's Locator. OnCreate subscribes to its commands and output
 * properties. OnCreateView inflates the layout and fills the control properties. OnResume, once
 * per fragment instance, wires validation, bindings and click handlers. A login click checks
 * validation and connectivity before running the login command, and the view model's success flag
 * or error message later hides the loading dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using ReactiveUI;
using Splat;
using Footprints.Core;
using Footprints.Core.ViewModels;
using Footprints.Android.FirstTime;
using Footprints.Core.Services;
using Acr.UserDialogs;

namespace Footprints.Android.Fragments
{
  public class NormalLoginFragment : ReactiveFragment<LoginViewModel>
  {
    /// <summary>
    /// The Arguments bundle is empty; nothing in this class reads it.
    /// </summary>
    public static NormalLoginFragment NewInstance()
    {
      var frag = new NormalLoginFragment() { Arguments = new Bundle() };
      return frag;
    }

    private IUserDialogs _dialog = Locator.Current.GetService<IUserDialogs>();
    private LocalPassword _localPassword = Locator.Current.GetService<LocalPassword>();
    private Validation _validation;
    private Sensors _sensors = Locator.Current.GetService<Sensors>();
    private UserService _userService = Locator.Current.GetService<UserService>();
    /// <summary>
    /// Set at the end of the first OnResume so that later resumes do not attach duplicate click
    /// handlers, bindings and validation rules.
    /// </summary>
    private bool _isLoaded;

    public NormalLoginFragment()
    {
      // Field initializers run before this body, so _userService and _localPassword are already
      // resolved here.
      var vm = new LoginViewModel(_userService, _localPassword);
      ViewModel = vm;

    }

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      
      // GetString needs the fragment to be attached to a context, so the localized message table
      // is built here rather than in the constructor.
      ViewModel.MessageTable = new Dictionary<string, string>()
      {
        {"AccountDisabled", GetString(Resource.String.Login_Disabled) },
        {"CannotFindAccount", GetString(Resource.String.Login_AccountNotFound) },
        {"TooManyFailedLogin", GetString(Resource.String.Login_LockOut) },
        {"UnknownError", GetString(Resource.String.Login_UnknownError) }
      };

      // Created here because it needs the Activity; WireUpValidation and the login click use it
      // later.
      _validation = new Validation(Activity);

      ViewModel.ContinueWithoutLogin.Subscribe(
        x =>
        {
          StartActivity(new Intent(Activity, typeof(HomeActivity)));
          Activity.Finish();
        });

      ViewModel.RequestAnAccount.Subscribe(
        x =>
        {
          var intent = new Intent(Activity, typeof(RequestAccountActivity));
          Navigation.SetFrom(intent, "LoginActivity");
          StartActivity(intent);
        });

      // Only a true value navigates, so the initial false emitted by WhenAnyValue is ignored.
      ViewModel.WhenAnyValue(x => x.OnLoginDone).Where(x => x == true)
        .Subscribe(x =>
        {
          _dialog?.HideLoading();

          StartActivity(new Intent(Activity, typeof(FirstTimeLoginConfirmationActivity)));
          Activity.Finish();
        });

      ViewModel.WhenAnyValue(x => x.OnLoginMessage).Where(x => x != null)
        .Subscribe(x =>
        {
          // Null is filtered out above, and an empty string is skipped here, so only a non-empty
          // message raises an alert.
          if (x != "")
          {
            _dialog?.HideLoading();
            _dialog?.Alert(x,"Error");
          }
        });
    }

    public override void OnResume()
    {
      base.OnResume();

      if (!_isLoaded)
      {
        // The controls were assigned in OnCreateView, which runs before OnResume, so they are
        // non-null here.
        WireUpValidation();

        this.Bind(ViewModel, x => x.Email, x => x.Email.Text);
        this.Bind(ViewModel, x => x.Password, x => x.Password.Text);
        this.Bind(ViewModel, x => x.Pin, x => x.Pin.Text);
        this.Bind(ViewModel, x => x.ConfirmedPin, x => x.ConfirmedPin.Text);

        // Execute returns an observable that does nothing until subscribed, hence the empty
        // Subscribe.
        ContinueWithoutLogin.Click += (src, ev) => { ViewModel.ContinueWithoutLogin.Execute(null).Subscribe(); };
        RequestAnAccount.Click += (src, ev) => { ViewModel.RequestAnAccount.Execute(null).Subscribe(); };

        Login.Click += async (src, ev) =>
        {
          // On invalid input it returns before the loading dialog is shown, so there is nothing to
          // hide.
          if (!_validation.IsValid())
          {
            return;
          }

          _dialog?.ShowLoading(GetString(Resource.String.Login_SigningIn));
          var connectivity = await _sensors.GetConnectivityAsync();
          // With no connectivity the loading dialog is hidden here. On success it is left for the
          // OnLoginDone or OnLoginMessage subscriptions to hide.
          if (connectivity.Value.IsOK)
          {
            await ViewModel.NormalLoginAsync.Execute();
          }
          else
          {
            _dialog?.HideLoading();
            _dialog?.Alert(GetString(Resource.String.Login_NoConnectivity), GetString(Resource.String.LoginTitle_Failed));
          }
        };

        ForgotPassword.Click += (src, ev) => 
        {
          Intent intent = new Intent(Activity, typeof(ResetPasswordActivity));
          StartActivity(intent);
        };

        _isLoaded = true;
      }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
       
      var view = inflater.Inflate(Resource.Layout.NormalLoginFragment, container, false);

			this.WireUpControls(view);

      return view;
    }

    public override void OnDestroy()
    {
      // Nulling the dialog makes the ?. calls in any later callback do nothing.
      if( _dialog != null )
      {
        _dialog.HideLoading();
        _dialog = null;
      }
      base.OnDestroy();
    }

    private void WireUpValidation()
    {
      _validation.AddRequiredValidation(Email, Resource.String.Username);
      Email.TextChanged += _validation.View_TextChanged;
      Email.FocusChange += _validation.View_FocusChange;

      _validation.AddRequiredValidation(Password, Resource.String.Password);
      Password.TextChanged += _validation.View_TextChanged;
      Password.FocusChange += _validation.View_FocusChange;

      _validation.AddRequiredValidation(Pin, Resource.String.Pin);
      Pin.TextChanged += _validation.View_TextChanged;
      Pin.FocusChange += _validation.View_FocusChange;

      _validation.AddRequiredValidation(ConfirmedPin, Resource.String.ConfirmedPin);
      ConfirmedPin.TextChanged += _validation.View_TextChanged;
      ConfirmedPin.FocusChange += _validation.View_FocusChange;

			// Check Confirm
			Func<EditText, bool> ConfirmPinCheckFunc = (x) =>
			{
				return x.Text == Pin.Text;
			};
			_validation.AddValidation(ConfirmedPin, ConfirmPinCheckFunc, GetString(Resource.String.ConfirmedPinMismatch));
		}



    /// <summary>
    /// Filled by WireUpControls in OnCreateView, which matches these property names to views in the
    /// inflated layout.
    /// </summary>
    public EditText Email { get; set; }
    public EditText Password { get; set; }
		public LinearLayout PinPanel { get; set; }
    public EditText Pin { get; set; }
    public EditText ConfirmedPin { get; set; }
    public Button Login { get; set; }
    public Button RequestAnAccount { get; set; }
    public Button ContinueWithoutLogin { get; set; }
    public Button ForgotPassword { get; set; }
  }
}
