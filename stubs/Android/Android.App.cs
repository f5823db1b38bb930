// Stand-in for Android.App: activities, fragments, dialogs, the application and services; the host (StandIn.Host) drives their lifecycle.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public enum StartCommandResult { Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public class Application : ContextWrapper
    {
        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Remove(callback);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
    }

    public class Activity : ContextWrapper
    {
        FragmentManager _fragmentManager;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public FragmentManager FragmentManager => _fragmentManager ??= new FragmentManager(this);
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater { get; } = new MenuInflater();
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => State == Host.Destroyed;

        internal View ContentView;
        internal Menu OptionsMenu;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal int State;

        public void SetContentView(int layoutResID) => SetContentView(Res.Inflate(this, layoutResID, null, false));
        public void SetContentView(View view) { ContentView = view; view.Attach(); }
        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();
        public void InvalidateOptionsMenu() { if (OptionsMenu != null) OnCreateOptionsMenu(OptionsMenu = new Menu()); }

        internal void PerformCreate() => OnCreate(null);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void Finish() => Host.Finish(this);
        public void FinishAffinity() => Host.FinishAll();
        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public void StartActivityForResult(Intent intent, int requestCode) => Host.Launch(this, intent, requestCode);
        public void RunOnUiThread(Action action) { if (Looper.OnThread) action(); else Looper.Post(action); }
        /// <summary>
        /// Projection, selection, selection arguments and sort order are ignored in this stub, and
        /// it returns a Cursor built from the URI path, whereas Android runs the query through the
        /// content provider using all of them.
        /// </summary>
        public ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => new Cursor(uri.Path);
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Context Context => Activity;
        public Bundle Arguments { get; set; }
        public bool RetainInstance { get; set; }
        public View View { get; internal set; }
        public Android.Content.Res.Resources Resources => Activity.Resources;
        internal int ContainerId;
        internal bool Resumed;

        public string GetString(int resId) => Res.String(resId);
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        /// <summary>
        /// The tag is ignored and the fragment is never added to the FragmentManager in this stub,
        /// unlike Android, which adds it through a committed transaction; OnCreateView is also
        /// never called here.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            Looper.Post(() =>
            {
                OnCreate(null);
                Dialog = OnCreateDialog(null);
                Dialog.Show();
            });
        }

        public void Dismiss() => Dialog?.Dismiss();
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Action> _pending = new List<Action>();
        internal readonly Activity Activity;
        internal readonly List<Fragment> Fragments = new List<Fragment>();

        internal FragmentManager(Activity activity) { Activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public bool ExecutePendingTransactions()
        {
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var op in pending) op();
            return pending.Length > 0;
        }

        internal void Enqueue(Action op)
        {
            _pending.Add(op);
            Looper.Post(() => ExecutePendingTransactions());
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<Action> _ops = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _ops.Add(() => Host.ReplaceFragment(_manager, containerViewId, fragment));
            return this;
        }

        public int Commit()
        {
            var ops = _ops.ToArray();
            _manager.Enqueue(() => { foreach (var op in ops) op(); });
            // This stub always returns 0, whereas Android returns the back stack entry id after
            // AddToBackStack and a negative number otherwise.
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public bool IsShowing => Host.Windows.Contains(this);
        internal string Title;
        internal View ContentView;
        internal virtual string Message => null;
        internal virtual string[] Options => new string[0];

        public void SetTitle(string title) { Title = title; }
        public void SetTitle(int titleId) { Title = Res.String(titleId); }
        public void SetContentView(int layoutResID) => SetContentView(Res.Inflate(Context, layoutResID, null, false));
        public void SetContentView(View view) { ContentView = view; }
        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        /// <summary>
        /// Always returns true and changes nothing in this stub, whereas Android reports whether
        /// the feature is supported and applies it to the window.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;
        /// <summary>
        /// Both settings are ignored in this stub; on Android, SetCancelable(false) stops the back
        /// key from cancelling the dialog, and SetCanceledOnTouchOutside controls cancelling on a
        /// touch outside it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public void SetCancelable(bool flag) { }

        public void Show() => Host.ShowWindow(this);
        /// <summary>
        /// This stub closes the window exactly as Dismiss does, whereas Android's Hide only hides
        /// the window and leaves the dialog undismissed.
        /// </summary>
        public void Hide() => Host.CloseWindow(this);
        public void Dismiss() => Host.CloseWindow(this);
        public void Cancel() { Host.CloseWindow(this); Cancelled(); }

        internal virtual void Cancelled() { }
        internal virtual void Answer(string text) => throw new CommandException("this dialog has no options; use its views");

        internal int Match(string text)
        {
            var options = Options;
            int i = Array.FindIndex(options, o => string.Equals(o, text, StringComparison.OrdinalIgnoreCase));
            if (i < 0) i = Array.FindIndex(options, o => o != null && o.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            if (i < 0 && int.TryParse(text, out var n) && n >= 0 && n < options.Length) i = n;
            if (i < 0) throw new CommandException("no option '" + text + "'; options: " + string.Join(" | ", options));
            return i;
        }
    }

    public class DatePickerDialog : Dialog
    {
        readonly IOnDateSetListener _listener;
        DateTime _date;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            _listener = listener;
            _date = new DateTime(year, monthOfYear + 1, dayOfMonth);
        }

        internal override string Message => "date " + _date.ToString("yyyy-MM-dd") + " (answer a date, OK or Cancel)";
        internal override string[] Options => new[] { "OK", "Cancel" };

        internal override void Answer(string text)
        {
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) _date = d;
            else if (Match(text) == 1) { Cancel(); return; }
            Dismiss();
            _listener?.OnDateSet(new DatePicker(Context), _date.Year, _date.Month - 1, _date.Day);
        }

        public interface IOnDateSetListener { void OnDateSet(DatePicker view, int year, int month, int dayOfMonth); }
    }

    public class TimePickerDialog : Dialog
    {
        readonly IOnTimeSetListener _listener;
        TimeSpan _time;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _listener = listener;
            _time = new TimeSpan(hourOfDay, minute, 0);
        }

        internal override string Message => "time " + _time.ToString(@"hh\:mm") + " (answer a time, OK or Cancel)";
        internal override string[] Options => new[] { "OK", "Cancel" };

        internal override void Answer(string text)
        {
            if (text.Contains(':') && TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var t)) _time = t;
            else if (Match(text) == 1) { Cancel(); return; }
            Dismiss();
            _listener?.OnTimeSet(new TimePicker(Context), _time.Hours, _time.Minutes);
        }

        public interface IOnTimeSetListener { void OnTimeSet(TimePicker view, int hourOfDay, int minute); }
    }
}
