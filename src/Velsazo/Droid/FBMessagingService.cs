/*
 * Receives Firebase Cloud Messaging token refreshes and messages, saves the token in the local
 * SQLite settings, and turns each incoming message into an Android notification. OnMessageReceived
 * drops message IDs already seen in this process. It then passes either the notification body or
 * the data "alert" and "link" values to SendNotification. SendNotification reads query parameters
 * from the link and opens the database if needed. It skips a message whose Guid is already stored,
 * records new ones, reports receipt to the server, may add badge entries to MainPage, and posts
 * the notification under an incrementing ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Support.V4.App;
using Firebase.Messaging;
using ZenteRo;
using ZenteRo.views;
using zentero.data;
using zentero.data.sql;
using Java.Net;
using SQLite.Net.Platform.XamarinAndroid;

namespace Velsazo.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FBMessagingService : FirebaseMessagingService
    {
        // as we are getting 2 pushmes (one for Notification => Android automatically displays & one for Data => from firebase.send() ==> we must store the last msg id

        public static string channelId = "YOUR_FCM_SENDER_ID";
        // Incremented before each Notify call, so the first notification uses 2; distinct IDs stop
        // a new notification from replacing an earlier one. Being static, it restarts at 1 with
        // the process.
        public static int NOTIFICATION_ID = 1;
        // Guids of push messages already shown; reloaded from the database only when a link
        // carries gnr, otherwise the previous list stays in use.
        public static List<Guid> storedMessages = null;
        // Message IDs seen by OnMessageReceived during this process lifetime; the list only grows
        // and is empty again after a restart.
        public static List<string> msgIds = null;

        public override void OnNewToken(string token)
        {
            SendRegistrationToServer(token);
        }
        void SendRegistrationToServer(string token)
        {
            try
            {
                // The token is assigned to the HTTP connection first, so it is set even if the
                // database step below throws and the exception is swallowed.
                ZenteRoHttpConnection.AppDeviceId = token;
                if (!SqlDatabase.IsInitialized())
                {
                    string strPathToDB = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "sqlite.db");
                    // The last argument is true when the database file does not exist yet.
                    SqlDatabase.openDatabase(new SQLitePlatformAndroidN(), strPathToDB, !File.Exists(strPathToDB));
                }
                SqlDatabase.setSetting(0, zentero.data.sql.userSetting.SettingType.AppFCMToken, token);
            }
            catch (Exception)
            {
            }
        }
        public override void OnMessageReceived(RemoteMessage message)
        {
            // verhindert wohl doppelte Nachricht! - Notification muss von Firebase auf Android-seitig geschehen, data Anteil macht manuellen POST erforderlich (Badge anzeigen, etc.)
            if (message != null && !string.IsNullOrEmpty(message.MessageId))
            {
                // Created lazily on the first message that has an ID.
                if (msgIds == null)
                {
                    msgIds = new List<string>();
                }
                // A repeated ID ends processing, so the second copy of the same message shows
                // nothing.
                if (msgIds.Contains(message.MessageId))
                {
                    return;
                }
                else
                {
                    msgIds.Add(message.MessageId);
                }
            }

            // A notification payload wins over data; its link is empty, so no Guid check applies
            // and the tap opens MainActivity without a URI.
            if (message.GetNotification() != null)
            {
                SendNotification(message.GetNotification().Body, "");
            }
            else
            {
                // Missing "alert" or "link" keys become empty strings rather than throwing.
                SendNotification(message.Data.ContainsKey("alert") ? message.Data["alert"] : "",
                    message.Data.ContainsKey("link") ? message.Data["link"] : "");
            }
        }

        public void SendNotification(string msg, string link)
        {
            Console.WriteLine("SendNotification");
            // Set before AppResourceTexts.appTitle is read for the notification title.
            AppResourceTexts.SetResourceManager("AppResourcesText.Velsazo");
            Context context = Android.App.Application.Context;
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            // ist es eine push-Nachricht von View PushMsg
            Guid msgId = Guid.Empty;
            Boolean noIgnore = false;
            int pushGnr = 0;
            string pushOnrs = "";
            PendingIntent resultPendingIntent;
            if (!string.IsNullOrEmpty(link))
            {
                // Example link "view?msgId=X&gnr=12&onrs=3,4&nignore=true" yields pushGnr 12,
                // pushOnrs "3,4" and noIgnore true; gnr must follow ? or &.
                Match matchMsgId = Regex.Match(link, @"msgId=([^&?]+)");
                Match matchGnr = Regex.Match(link, @"[\?&]gnr=(\d+)");
                Match matchOnrs = Regex.Match(link, @"onrs=(((\d+),?)+)");
                Match matchNoIgn = Regex.Match(link, @"nignore=([^&?]+)");
                // gnr,onrs, nignore
                if (matchMsgId.Success)
                {
                    // On a failed parse the out value becomes Guid.Empty, which later means the
                    // message is treated as not coming from a push view.
                    Guid.TryParse(matchMsgId.Groups[1].Value, out msgId);
                }
                if (matchGnr.Success)
                {
                    int.TryParse(matchGnr.Groups[1].Value, out pushGnr);
                }
                if (matchOnrs.Success)
                {
                    pushOnrs = matchOnrs.Groups[1].Value;
                }
                if (matchNoIgn.Success)
                {
                    Boolean.TryParse(matchNoIgn.Groups[1].Value, out noIgnore);
                }

                // The link is wrapped in the custom scheme with startType=Push appended and sent
                // explicitly to MainActivity; request code 0 is shared by every notification.
                resultPendingIntent = PendingIntent.GetActivity(context, 0, new Intent(Intent.ActionView, Android.Net.Uri.Parse("s2169://" + link + "&startType=Push"), context, typeof(MainActivity)), 0);
            }
            else
            {
                resultPendingIntent = PendingIntent.GetActivity(context, 0, new Intent(this, typeof(MainActivity)), 0);
            }

            if (!SqlDatabase.IsInitialized())
            {
                string strPathToDB = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "sqlite.db");
                SqlDatabase.openDatabase(new SQLitePlatformAndroidN(), strPathToDB, !File.Exists(strPathToDB));
            }
            List<pushmsg> storedMsgIds = null;
            if (pushGnr > 0)
            {
                // Stored records are only loaded when the link names a gnr.
                storedMsgIds = SqlDatabase.GetPushMsgList();
            }
            if (storedMsgIds != null)
            {
                // TimeSpan.Days counts whole days, so a record from 47 hours ago (Days 1) is kept
                // and one from 50 hours ago (Days 2) is dropped.
                storedMessages = storedMsgIds.Where(w => (DateTime.Now - w.LastReceived).Days < 2).Select(s => s.MsgId).ToList();
            }
            if (storedMessages == null)
            {
                storedMessages = new List<Guid>();
                Console.WriteLine("storedMessages null");
            }

            // 1: wenn msgId geliefet wird, dann ist es ein push von ProjectDataPushView
            if (msgId == Guid.Empty || !storedMessages.Contains(msgId))
            { // um doppelte Anzeige der Benachrichtigung zu vermeiden => pushs werden evtl auch werden von emPfangen einmal auf dem Handy vom FCM zur Anzeige gebracht und dann kommen sie noch als data-part in den Service!!
              // Wird in einer Var abgelegt

                if (msgId != Guid.Empty && pushGnr > 0)
                {
                    // Only messages with both a Guid and a gnr are persisted, so only those are
                    // caught as duplicates later.
                    SqlDatabase.setPushMsgIds(new zentero.data.sql.pushmsg() { Gnr = pushGnr, MsgId = msgId, LastReceived = DateTime.Now });
                }

                Android.Net.Uri defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                NotificationCompat.Builder builder = new NotificationCompat.Builder(context, channelId);
                builder
                    .SetContentText(msg)
                    .SetContentTitle(AppResourceTexts.appTitle)
                    .SetColor(Android.Graphics.Color.Rgb(105, 121, 43))
                    .SetSmallIcon(Resource.Drawable.ic_velsazo_notification)
                    .SetContentIntent(resultPendingIntent)
                    .SetStyle(new NotificationCompat.BigTextStyle().BigText(msg))
                    .SetDefaults((int)NotificationDefaults.All)
                    .SetPriority(NotificationCompat.PriorityMax)
                    .SetAutoCancel(true);

                if (msgId != Guid.Empty)
                {
                    try
                    {
                        // Result blocks until the HTTP call finishes; any failure, including
                        // offline, goes to the empty catch and skips the badge update but still
                        // shows the notification.
                        bool retVal = new ZenteRoHttpConnection(pushGnr, 0, true).setPushEmpfangsDatum(msgId).Result;

                        // The in-app badge is updated only while the app is awake, nignore is not
                        // true, no kiosk gnr is set and the open configuration matches the
                        // message's gnr and has an app.
                        if (!App.appIsSleeping && !noIgnore && MainPage.instanceConfig != null && MainPage.instanceConfig.Gnr == pushGnr &&
                            App.KioskGnr == 0 && MainPage.instanceConfig.HasApp)
                        {
                            if (!string.IsNullOrEmpty(pushOnrs))
                            {
                                // Each comma-separated number becomes one notification item, for
                                // example "3,4" adds onr "3" and onr "4".
                                foreach (string eintrag in pushOnrs.Split(','))
                                {
                                    MainPage.notifications.Add(new notificationItem() { onr = eintrag, onrgnr = "0" });
                                }
                            }
                            else
                            {
                                // Without onrs a single item with onr "0" is added.
                                MainPage.notifications.Add(new notificationItem() { onr = "0", onrgnr = "0" });
                            }
                            MainPage.SetBadge(true);
                        }
                    }
                    catch (Exception)
                    {
                        // hat nicht geklappt - offline??
                    }
                }
                // Display the Notification
                NOTIFICATION_ID++;
                notificationManager.Notify(NOTIFICATION_ID, builder.Build());
            }
        }
    }
}
