/*
 * Home screen for visitors who are not logged in, offering two actions: request an account or
 * browse public data. Each button's Click executes a parameterless command on
 * NoLoginHomeWizardViewModel. The fragment's own subscriptions, set up in OnCreate, receive the
 * command results and do the navigation. Requesting an account opens RequestAccountActivity.
 * Exploring public data hands the configured website address to any app that can view it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Footprints.Core.ViewModels;
using ReactiveUI;
using Footprints.Android.Fragments;
using static Footprints.Core.Config;
using Android.Net;
using Footprints.Android.FirstTime;

namespace Footprints.Android.Fragments
{
    public partial class NoLoginHomeWizardFragment : ReactiveFragment<NoLoginHomeWizardViewModel>
    {
        public static NoLoginHomeWizardFragment NewInstance() => new NoLoginHomeWizardFragment { Arguments = new Bundle() };

        public NoLoginHomeWizardFragment()
        {
            this.ViewModel = new NoLoginHomeWizardViewModel();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.ViewModel.RequestAnAccount.Subscribe(_ =>
            {
				var intent = new Intent(this.Activity, typeof(RequestAccountActivity));
				// Tags the intent with HomeActivity's name as its origin before it is started.
				Navigation.SetFrom(intent, nameof(HomeActivity));
				this.Activity.StartActivity(intent);
            });

            this.ViewModel.ExplorePublicData.Subscribe(_ =>
            {
                // Website.ExplorePublicData comes from Core's Config; ACTION_VIEW lets the system
                // pick a browser or other viewer for the URI.
                var url = global::Android.Net.Uri.Parse(Website.ExplorePublicData);
                var intent = new Intent(Intent.ActionView, url);
                this.Activity.StartActivity(intent);
            });
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.NoLoginHomeWizardFragment, container, false);
            this.WireUpControls(view);
            this.RequestAnAccount.Click += (src, ev) =>
                this.ViewModel.RequestAnAccount.Execute(null).Subscribe();
            this.ExplorePublicData.Click += (src, ev) =>
                this.ViewModel.ExplorePublicData.Execute(null).Subscribe();

            return view;
        }

        public Button RequestAnAccount { get; set; }
        public Button ExplorePublicData { get; set; }
    }
}
