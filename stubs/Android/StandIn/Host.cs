// The stand-in device's side of the Android platform: the application, activity stack and lifecycle, fragments, services, broadcasts, windows, outside apps, and the commands a device front end calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using ReactiveUI;

namespace StandIn
{
    public class JavaValue : Java.Lang.Object
    {
        public JavaValue(object value) { Value = value; }
        public object Value { get; }
        public static Java.Lang.Object Wrap(object value) => value as Java.Lang.Object ?? (value == null ? null : new JavaValue(value));
        public override string ToString() => Value?.ToString();
    }

    /// <summary>
    /// Unlike a cursor from an Android query, this one always has a first row, maps every column
    /// name to index 0 and returns the path it was made with for every column.
    /// </summary>
    class Cursor : Java.Lang.Object, ICursor
    {
        readonly string _path;
        public Cursor(string path) { _path = path; }
        public int GetColumnIndexOrThrow(string columnName) => 0;
        public string GetString(int columnIndex) => _path;
        public bool MoveToFirst() => true;
    }

    public class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    public class OutsideRequest
    {
        public string What { get; internal set; }
        public bool WantsFile { get; internal set; }
        internal Activity Caller;
        internal int RequestCode;
        internal Intent Intent;
        internal Action<string> Done;
    }

    public static class Host
    {
        internal const int Created = 1, Started = 2, Resumed = 3, Destroyed = 4;
        static readonly string[] MediaActions = { MediaStore.ActionImageCapture, MediaStore.ActionVideoCapture, MediaStore.Audio.Media.RecordSoundAction, Intent.ActionGetContent, "com.sec.android.app.myfiles.PICK_DATA" };
        static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        static readonly Queue<string> Files = new Queue<string>();
        static readonly List<string> Notes = new List<string>();
        static View _focused;
        static int _startId;

        public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "standin-device");
        public static bool PermissionsGranted { get; set; } = true;
        public static Application App { get; private set; }
        public static List<Activity> Stack { get; } = new List<Activity>();
        public static List<Dialog> Windows { get; } = new List<Dialog>();
        public static string Loading { get; internal set; }
        public static OutsideRequest Outside { get; private set; }
        public static Activity Top => Stack.LastOrDefault(a => !a.IsFinishing);
        internal static readonly Dictionary<BroadcastReceiver, IntentFilter> Receivers = new Dictionary<BroadcastReceiver, IntentFilter>();

        public static void Start(Type resourceType, string resourcesDir, Assembly app = null)
        {
            app ??= resourceType.Assembly;
            Directory.CreateDirectory(DataDir);
            Res.Load(resourceType, resourcesDir);
            Looper.Start();
            RxApp.MainThreadScheduler = Looper.Scheduler;
            Looper.Run(() =>
            {
                var appType = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                App = appType == null ? new Application() : (Application)New(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                App.OnCreate();
                var main = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true) ?? throw new CommandException("no MainLauncher activity");
                Launch(App, new Intent(App, main).SetAction("android.intent.action.MAIN"), -1);
            });
        }

        static object New(Type type, params object[] args)
        {
            try { return Activator.CreateInstance(type, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); throw; }
        }

        internal static Java.IO.File Dir(params string[] parts)
        {
            var path = Path.Combine(new[] { DataDir }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal static void Toast(string text) { lock (Notes) Notes.Add("toast: " + text); }

        internal static void Crash(Exception e)
        {
            lock (Notes) Notes.Add("crash: " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        internal static string[] TakeNotes()
        {
            lock (Notes)
            {
                var notes = Notes.ToArray();
                Notes.Clear();
                return notes;
            }
        }

        internal static string TakeFile() => Files.Count > 0 ? Files.Dequeue() : null;

        static void Each(Activity a, Action<Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var c in App?.Callbacks.ToArray() ?? new Application.IActivityLifecycleCallbacks[0]) call(c);
        }

        static IEnumerable<Fragment> Fragments(Activity a) => a.FragmentManager.Fragments.ToArray();

        internal static void Launch(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity;
            Looper.Post(() =>
            {
                // Only an intent whose component is an Activity type reaches the app's own
                // activities. An implicit intent is never matched against the app's own intent
                // filters, as it can be on Android, and goes to OpenOutside instead.
                if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component)) StartActivity(caller, intent, requestCode);
                else
                {
                    var target = intent.Action == Intent.ActionChooser ? (Intent)intent.Extras.Values[Intent.ExtraIntent] : intent;
                    OpenOutside(target.ToString(), caller, requestCode, target, null);
                }
            });
        }

        static void StartActivity(Activity caller, Intent intent, int requestCode)
        {
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                foreach (var old in Stack.ToArray()) { old.IsFinishing = true; Destroy(old); }
            var previous = Stack.LastOrDefault();
            if (previous != null) Pause(previous);
            var a = (Activity)New(intent.Component);
            a.Intent = intent;
            a.Caller = caller;
            a.RequestCode = requestCode;
            Stack.Add(a);
            a.State = Created;
            a.PerformCreate();
            Each(a, c => c.OnActivityCreated(a, null));
            Resume(a);
            a.OptionsMenu = new Menu();
            a.OnCreateOptionsMenu(a.OptionsMenu);
            if (previous != null) Stop(previous);
        }

        static void Resume(Activity a)
        {
            if (a.State >= Resumed) return;
            // A stopped activity that comes back goes straight through PerformStart with no
            // restart callback, where Android calls onRestart before onStart.
            if (a.State < Started)
            {
                // As Activity.performStart: transactions committed in OnCreate run before OnStart.
                a.FragmentManager.ExecutePendingTransactions();
                a.State = Started;
                a.PerformStart();
                Each(a, c => c.OnActivityStarted(a));
                foreach (var f in Fragments(a)) f.OnStart();
            }
            a.State = Resumed;
            a.PerformResume();
            Each(a, c => c.OnActivityResumed(a));
            foreach (var f in Fragments(a).Where(f => !f.Resumed)) { f.Resumed = true; f.OnResume(); }
        }

        static void Pause(Activity a)
        {
            if (a.State != Resumed) return;
            a.State = Started;
            if (_focused?.Context == a) _focused = null;
            foreach (var f in Fragments(a).Where(f => f.Resumed)) { f.Resumed = false; f.OnPause(); }
            a.PerformPause();
            Each(a, c => c.OnActivityPaused(a));
        }

        static void Stop(Activity a)
        {
            Pause(a);
            if (a.State != Started) return;
            a.State = Created;
            foreach (var f in Fragments(a)) f.OnStop();
            a.PerformStop();
            Each(a, c => c.OnActivityStopped(a));
        }

        static void Destroy(Activity a)
        {
            Stop(a);
            if (a.State == Destroyed) return;
            a.State = Destroyed;
            Stack.Remove(a);
            Windows.RemoveAll(w => w.Context == a);
            foreach (var f in Fragments(a)) f.OnDestroy();
            a.PerformDestroy();
            Each(a, c => c.OnActivityDestroyed(a));
        }

        internal static void Finish(Activity a)
        {
            if (a.IsFinishing) return;
            a.IsFinishing = true;
            Looper.Post(() =>
            {
                if (a.State == Destroyed) return;
                bool wasTop = Stack.LastOrDefault() == a;
                Pause(a);
                if (a.RequestCode >= 0 && a.Caller != null && a.Caller.State != Destroyed)
                    a.Caller.PerformActivityResult(a.RequestCode, a.ResultCode, a.ResultData);
                if (wasTop && Outside == null && Top is Activity below && below != a) Resume(below);
                Destroy(a);
            });
        }

        internal static void FinishAll()
        {
            foreach (var a in Stack.ToArray()) Finish(a);
        }

        internal static void ReplaceFragment(FragmentManager manager, int containerId, Fragment fragment)
        {
            var a = manager.Activity;
            foreach (var old in manager.Fragments.Where(f => f.ContainerId == containerId).ToArray())
            {
                if (old.Resumed) { old.Resumed = false; old.OnPause(); }
                old.OnStop();
                old.OnDestroy();
                manager.Fragments.Remove(old);
                old.View?.Parent?.RemoveView(old.View);
            }
            fragment.Activity = a;
            fragment.ContainerId = containerId;
            manager.Fragments.Add(fragment);
            // Only OnCreate, OnCreateView, OnStart and OnResume are called here, where Android
            // also calls onAttach and onViewCreated.
            fragment.OnCreate(null);
            var container = a.FindViewById(containerId) as ViewGroup;
            fragment.View = fragment.OnCreateView(a.LayoutInflater, container, null);
            if (fragment.View != null) container?.AddView(fragment.View);
            if (a.State >= Started) fragment.OnStart();
            if (a.State == Resumed) { fragment.Resumed = true; fragment.OnResume(); }
        }

        internal static ComponentName StartService(Context from, Intent intent)
        {
            Looper.Post(() =>
            {
                if (!Services.TryGetValue(intent.Component, out var service))
                {
                    Services[intent.Component] = service = (Service)New(intent.Component);
                    service.OnCreate();
                }
                // Start ids come from one counter shared by all services, and flags are always 0,
                // whereas Android numbers start requests per service.
                service.OnStartCommand(intent, 0, ++_startId);
            });
            return new ComponentName(intent.Component.FullName);
        }

        internal static void Broadcast(Context from, Intent intent)
        {
            Looper.Post(() =>
            {
                // Every receiver gets the application as its context, while Android gives a
                // registered receiver the context it was registered with.
                if (intent.Component != null) ((BroadcastReceiver)New(intent.Component)).OnReceive(App, intent);
                else foreach (var r in Receivers.Where(r => r.Value.Actions.Contains(intent.Action)).ToArray()) r.Key.OnReceive(App, intent);
            });
        }

        internal static void ShowWindow(Dialog dialog) => Looper.RunOrPost(() =>
        {
            if (Windows.Contains(dialog)) return;
            Windows.Add(dialog);
            dialog.ContentView?.Attach();
        });

        internal static void CloseWindow(Dialog dialog) => Looper.RunOrPost(() => Windows.Remove(dialog));

        internal static void Focus(View view)
        {
            if (_focused == view) return;
            var old = _focused;
            _focused = view;
            old?.RaiseFocusChange(false);
            view?.RaiseFocusChange(true);
        }

        /// <summary>
        /// No other app runs. The request is only recorded and the top activity stopped, and it
        /// ends when HandFile supplies a file or Back cancels it, or at once when a file was handed
        /// in earlier.
        /// </summary>
        internal static void OpenOutside(string what, Activity caller, int requestCode, Intent intent, Action<string> done)
        {
            lock (Notes) Notes.Add("opened: " + what);
            bool wantsFile = done != null || requestCode >= 0 && MediaActions.Contains(intent?.Action);
            Outside = new OutsideRequest { What = what, WantsFile = wantsFile, Caller = caller, RequestCode = requestCode, Intent = intent, Done = done };
            if (Top != null) Stop(Top);
            if (wantsFile && Files.Count > 0) Looper.Post(() => ReturnFromOutside(Files.Dequeue()));
        }

        static void ReturnFromOutside(string file)
        {
            var request = Outside;
            Outside = null;
            var path = file;
            if (file != null && request.Intent?.GetStringExtra(MediaStore.ExtraOutput) is string output)
                File.Copy(file, path = Android.Net.Uri.Parse(output).Path, true);
            if (request.RequestCode >= 0 && request.Caller != null && request.Caller.State != Destroyed)
                request.Caller.PerformActivityResult(request.RequestCode, path == null ? Result.Canceled : Result.Ok, path == null ? null : new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
            if (Top != null) Resume(Top);
            request.Done?.Invoke(path);
        }

        static View Find(string target)
        {
            var root = Screen.ActiveRoot() ?? throw new CommandException(Windows.Count > 0 ? "a dialog is open: answer it or go back" : "nothing on the screen");
            if (target.StartsWith("#"))
            {
                var numbered = Screen.Numbered(root);
                int n = int.Parse(target.Substring(1));
                return n >= 1 && n <= numbered.Count ? numbered[n - 1] : throw new CommandException("no view " + target);
            }
            var m = Regex.Match(target, @"^(\w+)\[(\d+)\]\.(\w+)$");
            if (m.Success)
            {
                var list = Find(m.Groups[1].Value) as AdapterView ?? throw new CommandException(m.Groups[1].Value + " is not a list");
                list.Layout();
                var row = list.Rows.ElementAtOrDefault(int.Parse(m.Groups[2].Value)) ?? throw new CommandException("no row " + m.Groups[2].Value);
                return Screen.Visible(row).FirstOrDefault(v => Eq(Res.Name(v.Id), m.Groups[3].Value)) ?? throw new CommandException("no view " + target);
            }
            var views = Screen.Visible(root).ToList();
            return views.FirstOrDefault(v => Eq(Res.Name(v.Id), target))
                ?? views.FirstOrDefault(v => v is TextView t && (Eq(t.Text, target) || t.Text == "" && Eq(t.Hint, target)))
                ?? throw new CommandException("no view '" + target + "' on the screen");
        }

        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static int Row(string[] rows, string row)
        {
            if (!row.StartsWith("\"") && int.TryParse(row, out var n) && n >= 0 && n < rows.Length) return n;
            row = row.Trim('"');
            int i = Array.FindIndex(rows, r => Eq(r, row) || Eq(r, "\"" + row + "\""));
            if (i < 0) i = Array.FindIndex(rows, r => r != null && r.IndexOf(row, StringComparison.OrdinalIgnoreCase) >= 0);
            return i >= 0 ? i : throw new CommandException("no row '" + row + "'");
        }

        public static void Tap(string target) => Command(() =>
        {
            var view = Find(target);
            if (!view.Enabled) throw new CommandException(target + " is disabled");
            if (view is EditText) Focus(view);
            if (view is SwipeRefreshLayout refresh) refresh.RaiseRefresh();
            else if (!view.PerformClick() && !(view is EditText)) Toast("(" + target + " does nothing when tapped)");
        });

        public static void Type(string target, string text) => Command(() =>
        {
            var view = Find(target);
            if (!view.Enabled) throw new CommandException(target + " is disabled");
            if (view is ProgressBar bar) { bar.SetProgress(int.Parse(text), true); return; }
            var field = view as EditText ?? throw new CommandException(target + " is not a text field");
            Focus(field);
            field.Text = text;
        });

        public static void Key(string target, string key) => Command(() =>
        {
            var view = (target == null ? _focused : Find(target)) ?? throw new CommandException("no view has the focus");
            var code = Enum.TryParse<Keycode>(key, true, out var k) ? k : throw new CommandException("no key " + key);
            Focus(view);
            view.RaiseKeyPress(new KeyEvent(KeyEventActions.Down, code));
            view.RaiseKeyPress(new KeyEvent(KeyEventActions.Up, code));
        });

        public static void Pick(string target, string row, bool longPress = false) => Command(() =>
        {
            var view = Find(target);
            if (view is AutoCompleteTextView auto) { auto.Choose(Row(auto.Items, row)); return; }
            var list = view as AdapterView ?? throw new CommandException(target + " is not a list or spinner");
            list.Layout();
            int i = Row(list.Rows.Select(Screen.RowText).ToArray(), row);
            long id = list.RawAdapter.GetItemId(i);
            if (list is AbsSpinner) list.SetSelection(i);
            else if (longPress) list.PerformItemLongClick(list.Rows[i], i, id);
            else if (!list.PerformItemClick(list.Rows[i], i, id)) Toast("(" + target + " rows do nothing when tapped)");
        });

        public static void Menu(string item) => Command(() =>
        {
            var a = Top ?? throw new CommandException("no activity");
            IMenuItem menuItem = Eq(item, "up") || Eq(item, "home") || Eq(item, "android:Home")
                ? new MenuItem { ItemId = Android.Resource.Id.Home, Title = "Up" }
                : a.OptionsMenu?.Items.FirstOrDefault(i => i.IsVisible && (Eq(Res.Name(i.ItemId), item) || Eq(i.Title, item))) ?? throw new CommandException("no menu item '" + item + "'");
            a.OnOptionsItemSelected(menuItem);
        });

        public static void Answer(string text) => Command(() => (Windows.LastOrDefault() ?? throw new CommandException("no dialog is open")).Answer(text));

        public static void Back() => Command(() =>
        {
            if (Outside != null) ReturnFromOutside(null);
            else if (Windows.Count > 0) Windows.Last().Cancel();
            else (Top ?? throw new CommandException("no activity")).OnBackPressed();
        });

        public static void HandFile(string path) => Command(() =>
        {
            if (!File.Exists(path)) throw new CommandException("no file " + path);
            if (Outside?.WantsFile == true) ReturnFromOutside(Path.GetFullPath(path));
            else Files.Enqueue(Path.GetFullPath(path));
        });

        static void Command(Action command) => Looper.Run(() =>
        {
            try { command(); }
            catch (CommandException) { throw; }
            catch (Exception e) { Crash(e); }
        });

        public static bool Settle(int quietMs = 300, int timeoutMs = 10000) => Looper.Settle(quietMs, timeoutMs);
    }
}
