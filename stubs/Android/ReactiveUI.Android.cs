// Stand-in for ReactiveUI's Android parts (ReactiveUI.AndroidSupport activities, ReactiveFragment, WireUpControls) over ReactiveUI 20.
using System;
using System.ComponentModel;
using System.Reflection;
using Android.App;
using Android.Support.V7.App;
using Android.Views;
using StandIn;

namespace ReactiveUI.AndroidSupport
{
    /// <summary>
    /// Unlike ReactiveUI's activities, this one offers no Changing or Changed observables and no
    /// activation signals; it raises only PropertyChanged, and only for ViewModel.
    /// </summary>
    public class ReactiveActionBarActivity : AppCompatActivity, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class ReactiveActionBarActivity<TViewModel> : ReactiveActionBarActivity, IViewFor<TViewModel> where TViewModel : class
    {
        TViewModel _viewModel;

        public TViewModel ViewModel
        {
            get => _viewModel;
            set { if (!ReferenceEquals(_viewModel, value)) { _viewModel = value; RaisePropertyChanged(nameof(ViewModel)); } }
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }
    }

    public static class ControlFetcherMixinSupport
    {
        public static void WireUpControls(this ReactiveActionBarActivity activity) => ControlFetcherMixin.Wire(activity, activity.FindViewById);
    }
}

namespace ReactiveUI
{
    /// <summary>
    /// Like the activity above, this fragment raises only PropertyChanged and has none of
    /// ReactiveUI's change or activation observables.
    /// </summary>
    public class ReactiveFragment<TViewModel> : Fragment, IViewFor<TViewModel>, INotifyPropertyChanged where TViewModel : class
    {
        TViewModel _viewModel;

        public event PropertyChangedEventHandler PropertyChanged;

        public TViewModel ViewModel
        {
            get => _viewModel;
            set { if (!ReferenceEquals(_viewModel, value)) { _viewModel = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ViewModel))); } }
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }
    }

    public static class ControlFetcherMixin
    {
        public static void WireUpControls(this Activity activity) => Wire(activity, activity.FindViewById);

        public static void WireUpControls(this Fragment fragment, View inflatedView) => Wire(fragment, inflatedView.FindViewById);

        internal static void Wire(object owner, Func<int, View> find)
        {
            foreach (var p in owner.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!typeof(View).IsAssignableFrom(p.PropertyType) || !p.CanWrite || p.DeclaringType.Assembly == typeof(View).Assembly) continue;
                int id = Res.IdOf("id", p.Name) ?? throw new MissingFieldException("Failed to wire up the Property " + p.Name + " to a View in your layout with a corresponding identifier");
                p.SetValue(owner, find(id));
            }
        }
    }
}
