// Stand-in for Android.Content, Android.OS, Android.Net, Android.Database, Android.Provider and Android.Media; the host (StandIn) does the device's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using StandIn;

namespace Android
{
    public static class Resource
    {
        public static class Id { public const int Home = 16908332; public const int Text1 = 16908308; public const int Content = 16908290; }
        public static class Layout { public const int SimpleListItem1 = 17367043; public const int SimpleSpinnerItem = 17367048; public const int SimpleSpinnerDropDownItem = 17367049; }
        public static class String { public const int Cancel = 17039360; public const int No = 17039369; public const int Ok = 17039370; public const int Yes = 17039379; }
        public static class Color { public const int Transparent = 17170445; public const int White = 17170443; public const int Black = 17170444; }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, ClearTask = 0x8000, NoHistory = 0x40000000 }

    public abstract class Context : Java.Lang.Object
    {
        public virtual Resources Resources => Resources.Instance;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public string GetString(int resId) => StandIn.Res.String(resId);
        public virtual void StartActivity(Intent intent) => Host.Launch(this, intent, -1);
        public virtual Context ApplicationContext => Host.App;
        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { DataDir = Host.DataDir };
        public virtual ContentResolver ContentResolver => new ContentResolver();
        public virtual Java.IO.File GetExternalFilesDir(string type) => Host.Dir("external", type ?? "");
        public virtual void SendBroadcast(Intent intent) => Host.Broadcast(this, intent);
        /// <summary>
        /// This stub always returns null and never delivers a sticky broadcast, whereas Android
        /// returns the current sticky broadcast that matches the filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Host.Receivers[receiver] = filter; return null; }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Host.Receivers.Remove(receiver);
        public virtual ComponentName StartService(Intent service) => Host.StartService(this, service);
    }

    public class ContextWrapper : Context { }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string className) { ClassName = className; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Type Component { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public List<string> Categories { get; } = new List<string>();
        public Bundle Extras { get; } = new Bundle();

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras.Values[ExtraIntent] = target;
            chooser.PutExtra("android.intent.extra.TITLE", title);
            return chooser;
        }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent PutExtra(string name, string value) { Extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, long value) { Extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { Extras.Values[name] = value; return this; }
        public Intent PutExtras(Bundle extras) { foreach (var kv in extras.Values) Extras.Values[kv.Key] = kv.Value; return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras.Values.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        /// <summary>
        /// An int extra is also accepted and widened here; Android's Bundle returns the default
        /// when the stored value is not a long.
        /// </summary>
        public long GetLongExtra(string name, long defaultValue) => Extras.Values.TryGetValue(name, out var v) && (v is long || v is int) ? Convert.ToInt64(v) : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Values.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        public string[] GetStringArrayExtra(string name) => Extras.Values.TryGetValue(name, out var v) ? v as string[] : null;
        /// <summary>
        /// This never returns null; Android returns null when no activity can handle the intent.
        /// </summary>
        public ComponentName ResolveActivity(PackageManager pm) => new ComponentName(Component?.FullName ?? Action);
        public override string ToString() => string.Join(" ", new[] { Action, Data?.ToString(), Type, Component?.Name }.Where(s => s != null));
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Actions.Add(action); }
        public List<string> Actions { get; } = new List<string>();
        /// <summary>
        /// The category is ignored here, unlike Android, where it is added to the filter and
        /// narrows what the filter matches.
        /// </summary>
        public void AddCategory(string category) { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// The URI is always opened as a local file path, whatever its scheme; Android resolves
        /// content URIs through their content providers.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }

    public interface IDialogInterface { void Cancel(); void Dismiss(); }

    public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked) { Which = which; IsChecked = isChecked; }
        public int Which { get; }
        public bool IsChecked { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string DataDir { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        /// <summary>
        /// Exactly one empty match is always returned, whatever the intent is; Android returns only
        /// the activities that match it, which may be none.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo> { new ResolveInfo() };
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        public string GetString(int id) => StandIn.Res.String(id);
        public string[] GetStringArray(int id) => StandIn.Res.StringArray(id);
        public float GetDimension(int id) => StandIn.Res.Dimension(id);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => StandIn.Res.Drawable(id);

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public Java.Lang.Object Get(string key) => Values.TryGetValue(key, out var v) ? v as Java.Lang.Object ?? new JavaValue(v) : null;
        public int GetInt(string key) => Values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutString(string key, string value) => Values[key] = value;
        public void Remove(string key) => Values.Remove(key);
    }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder { }

    public static class Environment
    {
        public const string DirectoryMovies = "Movies";
        public const string DirectoryPictures = "Pictures";
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Host.Dir("sdcard", type);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        /// <summary>
        /// A string without "://", such as "mailto:x", has a null scheme in this stub, whereas
        /// Android's parser gives "mailto".
        /// </summary>
        public string Scheme => _text.Contains("://") ? _text.Substring(0, _text.IndexOf("://")) : null;
        /// <summary>
        /// For other schemes this returns System.Uri's AbsolutePath, which stays percent-encoded;
        /// Android's getPath returns the decoded path.
        /// </summary>
        public string Path => _text.StartsWith("file://") ? _text.Substring(7) : Scheme == null ? _text : new System.Uri(_text).AbsolutePath;
        public override string ToString() => _text;
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        bool MoveToFirst();
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind { MiniKind = 1, FullScreenKind = 2, MicroKind = 3 }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraDurationLimit = "android.intent.extra.durationLimit";
        public const string ExtraOutput = "output";

        public static class Audio
        {
            public static class Media { public const string RecordSoundAction = "android.provider.MediaStore.RECORD_SOUND"; }
        }

        public static class Images
        {
            public static class Media
            {
                public static class InterfaceConsts { public const string Data = "_data"; }
            }
        }
    }
}

namespace Android.Media
{
    public enum AudioSource { Default = 0, Mic = 1 }
    public enum AudioEncoder { Default = 0, AmrNb = 1, Aac = 3 }
    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2 }

    public class MediaRecorder : Java.Lang.Object
    {
        string _path;
        /// <summary>
        /// The recorder settings and the Prepare and Start calls are ignored and nothing is
        /// recorded.
        /// </summary>
        public void SetAudioSource(AudioSource source) { }
        public void SetOutputFormat(OutputFormat format) { }
        public void SetAudioEncoder(AudioEncoder encoder) { }
        public void SetOutputFile(string path) { _path = path; }
        public void Prepare() { }
        public void Start() { }
        public void Stop()
        {
            // Instead of microphone audio, the output path gets the file supplied by
            // Host.TakeFile, or an empty file when there is none.
            var handed = Host.TakeFile();
            if (handed != null) File.Copy(handed, _path, true);
            else File.WriteAllBytes(_path, new byte[0]);
        }
        public void Reset() { }
        public void Release() { }
    }

    public static class ThumbnailUtils
    {
        /// <summary>
        /// The file and the kind are ignored, and a 96 by 96 bitmap with no image data is always
        /// returned; Android decodes a frame and returns null when it cannot.
        /// </summary>
        public static Android.Graphics.Bitmap CreateVideoThumbnail(string filePath, Android.Provider.ThumbnailKind kind) => new Android.Graphics.Bitmap(96, 96, null);
    }
}
