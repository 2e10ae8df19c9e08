// Stand-in for Android's core (Android.OS, Android.Content, Android.App, Android.Util, Android.Net,
// Android.Provider, Android.Media, Android.Hardware): the main thread's queue, contexts with their
// system services and assets, activities and their lifecycle, notifications and the media player.
// Members the host calls to drive them are marked "host".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content.Res;
using Android.Locations;
using Android.Views;

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBean = 16, JellyBeanMr2 = 18, Lollipop = 21, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>host: the API level of the device.</summary>
            public static BuildVersionCodes SdkInt = BuildVersionCodes.P;
        }
    }

    public class Bundle : Java.Lang.Object { }

    public sealed record ParcelUuid(string Uuid)
    {
        public static ParcelUuid FromString(string uuid) => new ParcelUuid(uuid.ToLowerInvariant());
    }

    /// <summary>The main thread: one queue of work, run by the host.</summary>
    public static class Looper
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly QueueContext context = new QueueContext();

        sealed class QueueContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Looper.Post(() => d(state));
        }

        /// <summary>
        /// Android's Looper has no Post; there, work reaches the main thread through a Handler,
        /// which this stub folds into Looper.
        /// </summary>
        public static void Post(Action action) => queue.Add(action);

        /// <summary>host: runs the queued work, awaits continuing on this queue as on Android's main
        /// thread. Returns once the queue is empty and until (if given) holds, or after the timeout.</summary>
        public static bool Drain(Func<bool> until = null, int timeoutMs = 5000)
        {
            var outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (true)
                {
                    while (queue.TryTake(out var action)) action();
                    if (until == null || until()) return true;
                    if (DateTime.UtcNow > end) return false;
                    if (queue.TryTake(out var next, 10)) next();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        /// <summary>
        /// Fixed at density 2 and 1080 by 1920 pixels unless the host changes them, while Android
        /// reads these values from the device's display.
        /// </summary>
        public float Density { get; set; } = 2;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined, Portrait, Landscape }

    public class Configuration { public Orientation Orientation { get; set; } }

    public class Resources
    {
        /// <summary>host: the device's display.</summary>
        public static Resources System { get; } = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    /// <summary>Reads the app's Assets folder next to the program.</summary>
    public class AssetManager
    {
        /// <summary>host: where the assets lie.</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Assets");

        public Stream Open(string fileName)
        {
            var path = Path.Combine(Root, fileName);
            if (!File.Exists(path)) throw new Java.IO.FileNotFoundException(fileName);
            return new AssetStream(File.OpenRead(path));
        }

        /// <summary>As Xamarin.Android's stream over a Java InputStream: it reads, but cannot seek or tell its Length.</summary>
        sealed class AssetStream : Stream
        {
            readonly Stream file;
            public AssetStream(Stream file) { this.file = file; }
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => file.Read(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override void Flush() { }
            protected override void Dispose(bool disposing) { if (disposing) file.Dispose(); base.Dispose(disposing); }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification", BluetoothService = "bluetooth", LocationService = "location";
        static readonly Dictionary<string, object> services = new Dictionary<string, object>();

        /// <summary>Device-wide services, as Android's.</summary>
        public object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                    services[name] = service = name switch
                    {
                        NotificationService => new NotificationManager(),
                        BluetoothService => new BluetoothManager(),
                        LocationService => new LocationManager(),
                        _ => null
                    };
                return service;
            }
        }

        public AssetManager Assets { get; } = new AssetManager();
        /// <summary>
        /// Every context returns the one shared Resources.System, whereas Android's
        /// Context.Resources holds the app's own resources.
        /// </summary>
        public Resources Resources => Resources.System;
        public readonly List<Intent> StartedActivities = new List<Intent>();
        /// <summary>
        /// Only records the intent; no activity is created or started, unlike Android.
        /// </summary>
        public void StartActivity(Intent intent) => StartedActivities.Add(intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri, Context context, Type type) { Action = action; Data = uri; Component = type; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public Type Component { get; }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute { public IntentFilterAttribute(string[] actions) { } }

    public static class Application
    {
        public static Context Context { get; } = new Context();
    }

    public class Service : Context { }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();
        /// <summary>
        /// Setting this only stores the value; the screen does not rotate as it would on Android.
        /// </summary>
        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;
        public View ContentView { get; private set; }

        /// <summary>host: starts the activity as Android does (OnCreate, then OnResume).</summary>
        public static T Launch<T>() where T : Activity, new()
        {
            var activity = new T();
            // Only OnCreate and OnResume run here; Android also calls OnStart between them.
            activity.OnCreate(null);
            activity.OnResume();
            return activity;
        }

        /// <summary>host: the activity goes to the background (its window stops) and comes back.</summary>
        public void Pause() { OnPause(); ContentView?.SetWindowStopped(true); }
        public void Resume() { OnResume(); ContentView?.SetWindowStopped(false); }

        public void SetContentView(View view)
        {
            ContentView = view;
            // Views are attached at once here, during OnCreate, whereas Android attaches them only
            // when the window is shown after OnResume.
            view.DispatchAttached(true);
        }

        /// <summary>host: the device rotated; the views are told as with configChanges declared.</summary>
        public virtual void OnConfigurationChanged(Configuration newConfig) => ContentView?.DispatchConfigurationChanged(newConfig);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
    }

    public enum NotificationDefaults { All = -1 }
    public enum PendingIntentFlags { None = 0 }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }
        /// <summary>
        /// The request code and flags are ignored; Android uses them to tell pending intents apart
        /// and to decide how an existing one is reused.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId, ContentText, ContentTitle, BigText;
        public int Color, SmallIcon, Defaults, Priority;
        public PendingIntent ContentIntent;
        public bool AutoCancel;
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>The posted notifications by id.</summary>
        public readonly ConcurrentDictionary<int, Notification> Notifications = new ConcurrentDictionary<int, Notification>();
        public void Notify(int id, Notification notification) => Notifications[id] = notification;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string uri;
        Uri(string uri) { this.uri = uri; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => uri;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Hardware
{
    public enum CameraFacing { Back, Front }
}

namespace Android.Media
{
    using Android.Content;

    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public class MediaPlayer : Java.Lang.Object
    {
        /// <summary>host: the size and length (ms) of the videos that the player opens.</summary>
        public static int SourceVideoWidth = 1920, SourceVideoHeight = 1080, SourceDuration = 120000;

        public interface IOnPreparedListener { void OnPrepared(MediaPlayer mp); }
        public class ErrorEventArgs : EventArgs { }
        /// <summary>
        /// Never raised in this stub.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        IOnPreparedListener prepared;
        public Android.Views.Surface Surface { get; private set; }
        public Android.Net.Uri DataSource { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsReleased { get; private set; }
        public int VideoWidth { get; private set; }
        public int VideoHeight { get; private set; }
        public int CurrentPosition { get; private set; }
        public int Duration { get; private set; }
        public int AudioSessionId => 1;

        public void SetOnPreparedListener(IOnPreparedListener listener) => prepared = listener;
        public void SetSurface(Android.Views.Surface surface) => Surface = IsReleased ? throw new Java.Lang.IllegalStateException() : surface;
        public void SetDataSource(Context context, Android.Net.Uri uri) => DataSource = uri;

        /// <summary>Reports OnPrepared through the main queue.</summary>
        public void PrepareAsync() => Android.OS.Looper.Post(() =>
        {
            VideoWidth = SourceVideoWidth;
            VideoHeight = SourceVideoHeight;
            Duration = SourceDuration;
            prepared?.OnPrepared(this);
        });

        /// <summary>
        /// Start, Pause, Stop and SeekTo only set fields and accept any state, even before
        /// preparing or after Release, where Android reports a state error. CurrentPosition stays
        /// where SeekTo left it instead of advancing during playback.
        /// </summary>
        public void Start() => IsPlaying = true;
        public void Pause() => IsPlaying = false;
        public void Stop() => IsPlaying = false;
        public void Release() => IsReleased = true;
        public void SeekTo(int msec) => CurrentPosition = msec;
    }
}
