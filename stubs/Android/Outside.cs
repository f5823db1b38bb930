// Stand-ins for the outside Android UI libraries no registry serves (Acr.UserDialogs, AndHUD, Universal Image Loader, HockeyApp, Koush, FAB, Plugin.CurrentActivity/Media/Permissions, OxyPlot's PlotView, Akavache.Sqlite3); their dialogs and requests go to the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using StandIn;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public Action OnOk { get; set; }
        public AlertConfig SetMessage(string message) { Message = message; return this; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnConfirm { get; set; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string icon = null) { Text = text; Action = action; }
        public string Text { get; set; }
        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
        public ActionSheetOption Cancel { get; set; }
        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null) { Cancel = new ActionSheetOption(text ?? "Cancel", action, icon); return this; }
    }

    public interface IProgressDialog : IDisposable
    {
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        IDisposable Confirm(ConfirmConfig config);
        IDisposable ActionSheet(ActionSheetConfig config);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        void ShowError(string message, int timeoutMillis = 2000);
        void ShowSuccess(string message, int timeoutMillis = 2000);
        void ErrorToast(string title, string description = null, int timeoutMillis = 3000);
    }

    public static class UserDialogs
    {
        // The device's dialogs need no activity, so they are there before Init too.
        public static IUserDialogs Instance { get; set; } = new DeviceDialogs();
        public static void Init(Activity activity) { }
    }
}

namespace AndroidHUD
{
    public enum MaskType { None = 1, Clear, Black }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();
        /// <summary>
        /// Progress, mask and timeout are ignored, so the loading state stays until Dismiss, unlike
        /// AndHUD, which closes itself once a timeout passes.
        /// </summary>
        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null) => Looper.RunOrPost(() => Host.Loading = status ?? "Loading");
        public void Dismiss(Context context = null) => Looper.RunOrPost(() => Host.Loading = null);
    }
}

namespace Com.Nostra13.Universalimageloader.Core
{
    public class ImageLoaderConfiguration : Java.Lang.Object
    {
        public static ImageLoaderConfiguration CreateDefault(Context context) => new ImageLoaderConfiguration();
    }

    public class DisplayImageOptions : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder ShowImageOnLoading(int imageRes) => this;
            public Builder ShowImageForEmptyUri(int imageRes) => this;
            public Builder ShowImageOnFail(int imageRes) => this;
            public Builder CacheInMemory(bool cacheInMemory) => this;
            public Builder ConsiderExifParams(bool considerExifParams) => this;
            public Builder ImageScaleType(Assist.ImageScaleType imageScaleType) => this;
            public Builder Displayer(Java.Lang.Object displayer) => this;
            public DisplayImageOptions Build() => new DisplayImageOptions();
        }
    }

    public class ImageLoader : Java.Lang.Object
    {
        public static ImageLoader Instance { get; } = new ImageLoader();
        public void Init(ImageLoaderConfiguration configuration) { }
        /// <summary>
        /// Only the address is recorded on the view; nothing is downloaded and the options are
        /// ignored, while the real loader fetches, caches and shows the image.
        /// </summary>
        public void DisplayImage(string uri, ImageView imageView, DisplayImageOptions options) { imageView.Image = uri; }
        public void CancelDisplayTask(ImageView imageView) { }
    }
}

namespace Com.Nostra13.Universalimageloader.Core.Assist
{
    public sealed class ImageScaleType : Java.Lang.Object
    {
        public static readonly ImageScaleType ExactlyStretched = new ImageScaleType();
    }
}

namespace Com.Nostra13.Universalimageloader.Core.Display
{
    public class FadeInBitmapDisplayer : Java.Lang.Object
    {
        public FadeInBitmapDisplayer(int durationMillis) { }
    }
}

namespace HockeyApp.Android
{
    public static class CrashManager
    {
        /// <summary>
        /// Registering does nothing here, while HockeyApp's CrashManager sets up crash reporting
        /// for the app.
        /// </summary>
        public static void Register(Context context, string appIdentifier) { }
    }

    public static class FeedbackManager
    {
        public static void Register(Context context, string appIdentifier) { }
        public static void ShowFeedbackActivity(Context context) => Host.OpenOutside("HockeyApp feedback screen", null, -1, null, null);
    }
}

namespace Koush
{
    public static class UrlImageViewHelper
    {
        public static void SetUrlDrawable(ImageView imageView, string url, int defaultResource) { imageView.Image = url; }
    }
}

namespace com.refractored.fab
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The button is not tied to the list here, while the real library hides and shows it as
        /// the list scrolls.
        /// </summary>
        public void AttachToListView(AbsListView listView) { }
    }
}

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : global::Android.Views.View
    {
        public PlotView(Context context) : base(context) { }
        public PlotView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public OxyPlot.PlotModel Model { get; set; }
    }
}

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache { }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity { Activity Activity { get; set; } }

    public static class CrossCurrentActivity
    {
        class Current_ : ICurrentActivity { public Activity Activity { get; set; } }
        public static ICurrentActivity Current { get; } = new Current_();
    }
}

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public System.IO.Stream GetStream() => System.IO.File.OpenRead(Path);
    }

    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        class Media : IMedia
        {
            public bool IsPickPhotoSupported => true;
            public Task<MediaFile> PickPhotoAsync()
            {
                var done = new TaskCompletionSource<MediaFile>();
                Looper.RunOrPost(() => Host.OpenOutside("gallery: pick a photo", null, -1, null, path => done.TrySetResult(path == null ? null : new MediaFile(path))));
                return done.Task;
            }
        }

        public static IMedia Current { get; } = new Media();
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage, Speech }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        class Permissions : IPermissions
        {
            /// <summary>
            /// Every permission gets the same single host-wide answer, unlike the real plugin,
            /// which checks and requests each permission on its own.
            /// </summary>
            static PermissionStatus Status => Host.PermissionsGranted ? PermissionStatus.Granted : PermissionStatus.Denied;
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status);
            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) => Task.FromResult(permissions.ToDictionary(p => p, p => Status));
        }

        public static IPermissions Current { get; } = new Permissions();
    }
}

namespace StandIn
{
    class Prompt : Dialog
    {
        readonly string _message;
        readonly (string Label, Action Act)[] _options;
        readonly Action _cancel;

        public Prompt(string title, string message, IEnumerable<(string, Action)> options, Action cancel) : base(Host.Top)
        {
            Title = title;
            _message = message;
            _options = options.ToArray();
            _cancel = cancel;
        }

        internal override string Message => _message;
        internal override string[] Options => _options.Select(o => o.Label).ToArray();
        internal override void Cancelled() => _cancel?.Invoke();

        internal override void Answer(string text)
        {
            var option = _options[Match(text)];
            Dismiss();
            option.Act?.Invoke();
        }
    }

    class DeviceDialogs : IUserDialogs
    {
        class Progress : IProgressDialog
        {
            public string Title;
            public void Show() => Looper.RunOrPost(() => Host.Loading = Title ?? "Loading");
            public void Hide() => Looper.RunOrPost(() => Host.Loading = null);
            public void Dispose() => Hide();
        }

        static IDisposable Show(Func<Prompt> prompt)
        {
            Prompt shown = null;
            Looper.RunOrPost(() => (shown = prompt()).Show());
            return Disposable.Create(() => Looper.RunOrPost(() => shown?.Dismiss()));
        }

        public IDisposable Alert(string message, string title = null, string okText = null) =>
            Show(() => new Prompt(title, message, new[] { (okText ?? "OK", (Action)null) }, null));

        public IDisposable Alert(AlertConfig config) =>
            Show(() => new Prompt(config.Title, config.Message, new[] { (config.OkText, config.OnOk) }, config.OnOk));

        public IDisposable Confirm(ConfirmConfig config) =>
            Show(() => new Prompt(config.Title, config.Message, new[] { (config.OkText, (Action)(() => config.OnConfirm?.Invoke(true))), (config.CancelText, () => config.OnConfirm?.Invoke(false)) }, () => config.OnConfirm?.Invoke(false)));

        public IDisposable ActionSheet(ActionSheetConfig config) =>
            Show(() => new Prompt(config.Title, null, config.Options.Select(o => (o.Text, o.Action)).Concat(config.Cancel == null ? new (string, Action)[0] : new[] { (config.Cancel.Text, config.Cancel.Action) }), config.Cancel?.Action));

        public void ShowLoading(string title = null, MaskType? maskType = null) => new Progress { Title = title }.Show();
        public void HideLoading() => new Progress().Hide();

        /// <summary>
        /// onCancel and cancelText are ignored, so no cancel button is offered, unlike
        /// Acr.UserDialogs, which shows one when onCancel is given.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var progress = new Progress { Title = title };
            if (show) progress.Show();
            return progress;
        }

        /// <summary>
        /// The timeout is ignored and the message goes to the host as a toast with a prefix, while
        /// Acr.UserDialogs shows it for the given time.
        /// </summary>
        public void ShowError(string message, int timeoutMillis = 2000) => Host.Toast("error: " + message);
        public void ShowSuccess(string message, int timeoutMillis = 2000) => Host.Toast("success: " + message);
        public void ErrorToast(string title, string description = null, int timeoutMillis = 3000) => Host.Toast("error: " + title + (description == null ? "" : " " + description));
    }
}
