/*
 * Shows community members and reports taps on them to a caller-supplied callback. On the first
 * resume, or on every resume when AlwaysReload is set, OnResume fetches users from UserService
 * under a loading dialog, wraps each as a Member and gives the list to MemberListAdapter.
 * ForceRemoteFetch is dropped when the device is offline. The click handler is attached on resume
 * and detached on pause, so taps are handled only while the fragment is active. In multi-select
 * mode a tap toggles a row's highlight and reports whether the member became selected or
 * deselected.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using ReactiveUI;
using Footprints.Core.Members.ViewModels;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Linq;
using Footprints.Core.Services;
using Footprints.Core;
using Footprints.Android.Members.Adapters;
using Footprints.Payload;
using Footprints.Payload.REST;
using Acr.UserDialogs;
using Splat;
using System;
using System.Collections.Generic;

namespace Footprints.Android.Members.Fragments
{
    public partial class UserListFragment : ReactiveFragment<MemberListViewModel>
    {
        UserService _userService;
        Sensors _sensors;
        IUserDialogs _dialog;

        /// <summary>
        /// In single-selection mode this always receives Clicked; only MultipleSelections produces
        /// Unclicked.
        /// </summary>
        public Action<Member, ClickStatus> OnItemClick { get; set; }
        /// <summary>
        /// Passed to GetCommunityUsersAsync; it is cleared when there is no connectivity, and it
        /// stays cleared for later reloads of this instance.
        /// </summary>
        public bool ForceRemoteFetch { get; set; }
        public bool MultipleSelections { get; set; }
        public bool AlwaysReload { get; set; }
        bool _isLoaded { get; set; }

        public static UserListFragment NewInstance() => new UserListFragment { Arguments = new Bundle() };
        List<Member> _members = new List<Member>();
        /// <summary>
        /// Positions index _members, the same list given to the adapter, so a position maps to the
        /// member shown in that row.
        /// </summary>
        List<int> _clickedItemPositions = new List<int>();
        /// <summary>
        /// Background for selected rows in multi-select mode; unselected rows go back to white.
        /// </summary>
        Color _clickedItemColor = new Color(144, 202, 249);
        Color _unclickedItemColor = new Color(255, 255, 255);
        public UserListFragment()
        {
            _userService = Locator.Current.GetService<UserService>();
            _sensors = Locator.Current.GetService<Sensors>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.ViewModel = new MemberListViewModel();
        }

        /// <summary>
        /// The override must return void, so OnResume returns at the first await and the fetch
        /// finishes later, possibly after OnPause has run.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();
            IProgressDialog metricsDialog = null;
            if (!_isLoaded || AlwaysReload)
            {
                if (ForceRemoteFetch)
                {
                    var connectivity = await _sensors.GetConnectivityAsync();
                    // When offline, the fetch falls back to a non-forced one.
                    if (!connectivity.Value.IsConnected)
                    {
                        ForceRemoteFetch = false;
                    }
                }

                metricsDialog = _dialog?.Loading(GetString(Resource.String.saving_dialog_title));
                try
                {
                    metricsDialog.Show();
                    // If this throws, the finally hides the dialog and _isLoaded stays false, so
                    // the next resume tries again.
                    var res = await _userService.GetCommunityUsersAsync(ForceRemoteFetch);
                    _members = res.Select(x => new Member(x)).ToList();
                    // The adapter is rebuilt on each reload, replacing whatever rows were shown
                    // before.
                    List.Adapter = new MemberListAdapter(this.Activity, _members);
                    // Removed first, as a pause during the fetch has already run OnPause.
                    List.ItemClick -= this.List_ItemClick;
                    List.ItemClick += this.List_ItemClick;
                }
                finally
                {
                    metricsDialog?.Hide();
                }

                _isLoaded = true;
                metricsDialog = null;
            }
            else
            {
                // Re-attaches the handler that OnPause removed; removing it first keeps at most
                // one subscription.
                List.ItemClick -= this.List_ItemClick;
                List.ItemClick += this.List_ItemClick;
            }
        }

        void List_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var selectedMember = _members[e.Position];
            if (MultipleSelections)
            {
                // Toggle example: tapping row 2 adds 2, highlights it and reports Clicked; tapping
                // it again removes 2, turns it white and reports Unclicked.
                if (!_clickedItemPositions.Any(x => x == e.Position))
                {
                    _clickedItemPositions.Add(e.Position);
                    e.View.SetBackgroundColor(_clickedItemColor);
                    OnItemClick?.Invoke(selectedMember, ClickStatus.Clicked);
                }
                else
                {
                    _clickedItemPositions.Remove(e.Position);
                    e.View.SetBackgroundColor(_unclickedItemColor);
                    OnItemClick?.Invoke(selectedMember, ClickStatus.Unclicked);
                }
            }
            else
            {
                OnItemClick?.Invoke(selectedMember, ClickStatus.Clicked);
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            // Pairs with the attach in OnResume, so a paused fragment does not react to list taps.
            List.ItemClick -= this.List_ItemClick;
        }

        public override void OnDestroy()
        {
            // Closes any loading dialog still shown by the shared service, for example when the
            // fragment is destroyed mid-fetch, before the reference is dropped.
            _dialog?.HideLoading();
            _dialog = null;
            base.OnDestroy();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.UserListFragment, container, false);
            this.WireUpControls(view);
            return view;
        }

        public ListView List { get; set; }
    }
}
