// Does Android's part: launches MainActivity on the stand-ins, prints the rendered screen, then hands
// the push service a token and a push message and prints the notification it posted.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Firebase.Messaging;
using Velsazo.Droid;
using Xamarin.Forms.Platform.Android;
using ZenteRo;
using ZenteRo.Server;

// The app's own folders lie in a folder of its own: Personal is $HOME/Documents, ApplicationData
// $XDG_CONFIG_HOME.
var home = Path.Combine(Path.GetTempPath(), "velsazo-start");
Environment.SetEnvironmentVariable("HOME", home);
Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
Directory.CreateDirectory(Path.Combine(home, "Documents"));
Directory.CreateDirectory(Path.Combine(home, ".config"));

using var server = new ZenteRoServer();
ZenteRoHttpConnection.ServerUrl = server.Url;

var activity = Activity.Launch<MainActivity>();
Looper.Drain();
Console.WriteLine("Screen:");
Print(activity.ContentView, 1);

var service = new FBMessagingService();
service.OnNewToken("device-token");
var link = $"termine?gnr=5&msgId={Guid.NewGuid()}&onrs=12,34&nignore=false";
service.OnMessageReceived(new RemoteMessage(Guid.NewGuid().ToString(), new Dictionary<string, string> { ["alert"] = "Neue Termine", ["link"] = link }));

var notifications = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
foreach (var (id, n) in notifications.Notifications)
{
    Console.WriteLine($"Notification {id}: \"{n.ContentTitle}\": \"{n.ContentText}\", opens {n.ContentIntent.Intent.Data}");
}
Console.WriteLine($"Receipts at the server: {server.Receipts.Count}");

static void Print(View view, int depth)
{
    var element = (view as IVisualElementRenderer)?.Element;
    var about = element == null ? "" : $" ({element.GetType().Name}{(string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId)}, {(view.Visibility == ViewStates.Visible ? "visible" : "hidden")})";
    Console.WriteLine(new string(' ', depth * 2) + view.GetType().Name + about);
    for (int i = 0; view is ViewGroup group && i < group.ChildCount; i++)
    {
        Print(group.GetChildAt(i), depth + 1);
    }
}
