/*
 * Unlocks the app with a locally stored password by binding a PIN field to
 * LocalPasswordLoginViewModel and reacting to its outcomes. The constructor resolves the shared
 * services from the Splat locator and hands them to the view model. OnCreate registers what
 * happens after a login attempt and after "forgot PIN". OnCreateView fills the control properties,
 * and OnResume later binds them, so the controls exist before any binding runs.
 */
using System;
using Acr.UserDialogs;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Footprints.Core.ViewModels;
using ReactiveUI;
using Splat;
using Footprints.Core.Services;
using Footprints.Core;
using Footprints.Android.FirstTime;
using System.Reactive.Linq;

namespace Footprints.Android.Fragments
{
	public partial class LocalPasswordLoginFragment : ReactiveFragment<LocalPasswordLoginViewModel>
    {
        LocalPassword _localPassword;
        IUserDialogs _dialog;
        UserRegistry _userRegistry;
        /// <summary>
        /// Set after the first OnResume so that bindings and click handlers are attached once;
        /// without it, every resume would add another Click handler and one tap would run login
        /// several times.
        /// </summary>
        bool _isLoaded = false;

        public static LocalPasswordLoginFragment NewInstance() => new LocalPasswordLoginFragment { Arguments = new Bundle() };

        public LocalPasswordLoginFragment()
        {
            _localPassword = Locator.Current.GetService<LocalPassword>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _userRegistry = Locator.Current.GetService<UserRegistry>();
            // The view model gets the same LocalPassword and UserRegistry instances that this
            // fragment uses, so erasing the password below affects what it checks against.
            this.ViewModel = new LocalPasswordLoginViewModel(_localPassword, _userRegistry);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The view model calls this with the result of each login attempt: true opens
            // HomeActivity, and false only shows an alert so the user can retry.
            this.ViewModel.OnLoginAttempt = (res) =>
            {
                if (res)
                {
                    var activity = this.Activity;
                    // Activity is null once the fragment is detached, and there is then no context
                    // to start an intent from.
                    if (activity == null) return;
                    var intent = new global::Android.Content.Intent(activity, typeof(HomeActivity));
                    activity.StartActivity(intent);
                    // Finishing removes the password screen from the back stack after a successful
                    // unlock.
                    activity.Finish();
                }
                else
                {
                    _dialog?.Alert("Please try again. We cannot match your local password.");
                }
            };

			this.ViewModel.ForgotPin
				.Subscribe(async _ => 
				{
					// The erase is awaited first, so LoginActivity opens only after the local
					// password is gone.
					await _localPassword.EraseAsync();
					var intent = new global::Android.Content.Intent(this.Activity, typeof(LoginActivity));
					this.Activity.StartActivity(intent);
					this.Activity.Finish();
				});
        }

        public override void OnResume()
        {
            base.OnResume();
            if (!_isLoaded)
            {
                // A two-way bind keeps the view model's Pin and the EditText text in step.
                this.Bind(this.ViewModel, x => x.Pin, x => x.Pin.Text);
                this.Login.Click += async (src, ev) =>
                    await this.ViewModel.LoginAsync.Execute();
                this.ForgotPin.Click += (src, ev) =>
                    this.ViewModel.ForgotPin.Execute(null).Subscribe();
                _isLoaded = true;
            }
        }

        public override void OnDestroy()
        {
            // Closes any loading indicator still shown through the shared dialog service before
            // the reference is dropped.
            _dialog?.HideLoading();
            _dialog = null;
            base.OnDestroy();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.LocalPasswordLoginFragment, container, false);
            this.WireUpControls(view);

            // Just a bit of styling
            this.ForgotPin.PaintFlags |= PaintFlags.UnderlineText;

            return view;
        }

        /// <summary>
        /// Login, ForgotPin and Pin are set by WireUpControls from the inflated layout and stay
        /// null until OnCreateView runs.
        /// </summary>
        public Button Login { get; set; }
        public TextView ForgotPin { get; set; }
        public EditText Pin { get; set; }
    }
}
