// Stand-in for the outside services: Firebase messaging (Firebase.Messaging), the support library's
// NotificationCompat (Android.Support.V4.App), SQLite.Net-PCL (handed on to sqlite-net-pcl) and the
// ZenteRo server: a small HTTP server on 127.0.0.1 that records each push receipt it is sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    /// <summary>host: built by the host as Firebase delivers it.</summary>
    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        public RemoteMessage(string messageId, IDictionary<string, string> data, string notificationBody = null)
        {
            MessageId = messageId;
            Data = data ?? new Dictionary<string, string>();
            notification = notificationBody == null ? null : new Notification(notificationBody);
        }

        public string MessageId { get; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string body) { Body = body; }
            public string Body { get; }
        }
    }
}

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public const int PriorityMax = 2;

        public class Style : Java.Lang.Object { }

        public class BigTextStyle : Style
        {
            public string Text { get; private set; }
            public BigTextStyle BigText(string cs) { Text = cs; return this; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification;
            public Builder(Context context, string channelId) { notification = new Notification { ChannelId = channelId }; }
            public Builder SetContentText(string text) { notification.ContentText = text; return this; }
            public Builder SetContentTitle(string title) { notification.ContentTitle = title; return this; }
            public Builder SetColor(int argb) { notification.Color = argb; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            /// <summary>
            /// Only a BigTextStyle's text is kept and any other style is dropped, while the support
            /// library applies whatever style it is given.
            /// </summary>
            public Builder SetStyle(Style style) { notification.BigText = (style as BigTextStyle)?.Text; return this; }
            public Builder SetDefaults(int defaults) { notification.Defaults = defaults; return this; }
            public Builder SetPriority(int pri) { notification.Priority = pri; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            /// <summary>
            /// Every call returns the same Notification object, which later setter calls keep
            /// changing. The support library builds a new notification on each Build.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}

namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform { }
}

namespace SQLite.Net
{
    public class SQLiteConnection : global::SQLite.SQLiteConnection
    {
        /// <summary>
        /// The platform argument is ignored; the connection is opened by sqlite-net-pcl with the
        /// path alone.
        /// </summary>
        public SQLiteConnection(Interop.ISQLitePlatform sqlitePlatform, string databasePath) : base(databasePath) { }
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroidN : Interop.ISQLitePlatform { }
}

namespace ZenteRo.Server
{
    /// <summary>Answers GET push/received?gnr=&amp;onr=&amp;msgId=[&amp;deviceId=] with "true" and
    /// records the receipt; anything else gets 404.</summary>
    public sealed class ZenteRoServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly ConcurrentQueue<(string MsgId, string DeviceId, int Gnr)> Receipts = new ConcurrentQueue<(string, string, int)>();
        public string Url { get; }

        public ZenteRoServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var query = context.Request.QueryString;
                    bool known = context.Request.Url.AbsolutePath == "/push/received" && Guid.TryParse(query["msgId"], out _) && int.TryParse(query["gnr"], out _);
                    if (known) Receipts.Enqueue((query["msgId"], query["deviceId"], int.Parse(query["gnr"])));
                    context.Response.StatusCode = known ? 200 : 404;
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(known ? "true" : "false"));
                    context.Response.Close();
                }
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        public void Dispose() => listener.Close();
    }
}
