/*
 * Lets a user request a password reset for an email address. OnCreate builds the view model with
 * localized error text, then subscribes to its done flag, which opens the login screen and closes
 * this one, and to its message, which shows an alert. OnResume adds validation, binds the email
 * field two ways and attaches the button's click handler only once. A click validates the input
 * and checks connectivity through Sensors before executing the reset command. A loading dialog
 * stays up until one of the subscriptions hides it.
 */
using System;
using Android.App;
using ReactiveUI.AndroidSupport;
using Footprints.Core.ViewModels;
using Splat;
using Footprints.Core;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Android.Content;
using ReactiveUI;

namespace Footprints.Android
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class ResetPasswordActivity : ReactiveActionBarActivity<ResetPasswordViewModel>
    {
        private IUserDialogs _dialog;
        private Sensors _sensors;
        private Validation _validation;
        /// <summary>
        /// Set after the first OnResume, so the click handler is attached once. Attaching it on
        /// each resume would run one reset per handler for every click.
        /// </summary>
        private bool _resetWired;

        public ResetPasswordActivity()
        {
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _sensors = Locator.Current.GetService<Sensors>();
        }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ResetPassword);
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.TitleForgotPassword);

            ViewModel = new ResetPasswordViewModel();
            // Localized text for the two message keys is set before any subscription or reset can
            // run.
            this.ViewModel.MessageTable = new System.Collections.Generic.Dictionary<string, string>
            {
                { "CannotFindAccount", GetString(Resource.String.TitleCannotFindAccount) },
                { "UnknownError", GetString(Resource.String.TitleTryLater) },
            };

            // With AdjustResize, the layout shrinks to fit above the soft keyboard, so the email
            // field and button stay reachable.
            Window.SetSoftInputMode(global::Android.Views.SoftInput.AdjustResize);
            _validation = new Validation(this);

            this.ViewModel
                .WhenAnyValue(x => x.OnResetPasswordDone)
                .Where(x => x)
                .Subscribe(x =>
                {
                    _dialog?.HideLoading();
     
                    StartActivity(new Intent(this, typeof(LoginActivity)));
                    Finish();                    
                });
            this.ViewModel
                .WhenAnyValue(x => x.OnResetPasswordMessage)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    // Nulls are filtered out above, and an empty string means no error, so only
                    // non-empty text raises the alert.
                    if (x != "")
                    {
                        _dialog?.HideLoading();
                        _dialog?.Alert(x, "Error");
                    }
                });
        }

        protected override void OnResume()
        {
            base.OnResume();
            WireUpValidation();

            // Keeps the view model's Email and the field's text in sync in both directions.
            this.Bind(ViewModel, x => x.Email, x => x.Email.Text);

            if (!_resetWired)
            {
            _resetWired = true;
            this.ResetPassword.Click += async (src, ev) =>
            {
                //Perform validation
                if (!_validation.IsValid())
                {
                    return;
                }
                _dialog?.ShowLoading(GetString(Resource.String.TitleLoading));

                // The reset runs only when the connectivity result reports IsOK. Otherwise the
                // loading dialog is hidden and an alert is shown instead.
                if ((await _sensors.GetConnectivityAsync()).Value.IsOK)
                {
                    // On success, the OnResetPasswordDone subscription hides the loading dialog
                    // and moves to the login screen.
                    await ViewModel.ResetPasswordAsync.Execute();
                }
                else
                {
                    _dialog?.HideLoading();
                    _dialog?.Alert(GetString(Resource.String.TitleCheckInternetConnection), GetString(Resource.String.TitleOops));
                }

            };
            }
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

        private void WireUpValidation()
        {
            // The email field is marked as required. The TextChanged and FocusChange handlers let
            // the Validation object recheck it as the user types or leaves the field.
            _validation.AddRequiredValidation(Email, Resource.String.EmailRequired);
            this.Email.TextChanged += _validation.View_TextChanged;
            this.Email.FocusChange += _validation.View_FocusChange;
        }


        public global::Android.Widget.EditText Email { get; set; }
        public global::Android.Widget.Button ResetPassword { get; set; }
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
    }
}
