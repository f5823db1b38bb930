/*
 * Shows a read-only profile for the User given to NewInstance. The name, email, phone and
 * organization labels follow the view model's User properties. The project list is filled once
 * from the user's projects. All of this is wired on the first OnResume, after OnCreateView has
 * filled the control properties.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Footprints.Core.Members.ViewModels;
using Footprints.Payload.REST;
using ReactiveUI;
using Splat;
using Footprints.Android;

namespace Footprints.Android.Members.Fragments
{
    public partial class ProfileFragment : ReactiveFragment<ProfileViewModel>
    {
        IUserDialogs _dialog;
        bool _isLoaded = false;
        /// <summary>
        /// The nested initializer sets User on the view model the constructor already created; it
        /// does not create a new view model.
        /// </summary>
        public static ProfileFragment NewInstance(User usr) => new ProfileFragment { Arguments = new Bundle(), ViewModel = { User = usr } };

        public ProfileFragment()
        {
            this.ViewModel = new ProfileViewModel();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
            if (!_isLoaded)
            {
                // Fires whenever either name part changes and joins them with a space, e.g. "Ada"
                // and "Lovelace" give "Ada Lovelace"; a null part renders as empty.
                this.ViewModel
                    .WhenAnyValue(x => x.User.FirstName, x => x.User.LastName, (first, last) => new { First = first, Last = last })
                    .Subscribe(name =>
                    {
                        this.Name.Text = $"{name.First} {name.Last}";
                    });

                this.OneWayBind(this.ViewModel, x => x.User.Email, x => x.Email.Text);
                this.OneWayBind(this.ViewModel, x => x.User.PhoneNumber, x => x.Phone.Text);
                // One-way bindings only push view model values to the labels; the labels never
                // write back.
                this.OneWayBind(this.ViewModel, x => x.User.Organization.Name, x => x.Organization.Text);
                // ToArray takes a snapshot of project names, so the list shows the projects
                // present at this moment.
                this.Projects.Adapter = new ArrayAdapter<string>(this.Activity, Resource.Layout.SimpleListItemFromToggleControlListAdapter, this.ViewModel.User.Projects.Select(c => c.Name).ToArray());
                _isLoaded = true;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ProfileFragment, container, false);
            this.WireUpControls(view);
            return view;
        }

		public TextView Name { get; set; }
        public TextView Email { get; set; }
        public TextView Organization { get; set; }
        public TextView Phone { get; set; }
        public ListView Projects { get; set; }
    }
}
