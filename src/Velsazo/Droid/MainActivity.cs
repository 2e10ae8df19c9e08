/*
 * Android launch activity: it sets up Xamarin.Forms and gives LayoutSettings the display's density
 * and its size in dp. It subscribes so App can switch between portrait-only and free rotation.
 * LoadApplication comes last, so these settings are in place before App is created.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZenteRo;

namespace Velsazo.Droid
{
    /// <summary>
    /// Declaring the orientation and screen-size changes stops Android from recreating the activity
    /// on rotation, so a rotation does not run OnCreate again.
    /// </summary>
    [Activity(Label = "Velsazo", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);

            // Die Anzeige liefert Pixel, der gemeinsame Code rechnet in dp.
            var metrics = Resources.DisplayMetrics;
            LayoutSettings.appDisplayDensity = metrics.Density;
            // For example, a density of 2 and 1080 pixels give a width of 540 dp.
            LayoutSettings.appContainerWidth = metrics.WidthPixels / metrics.Density;
            LayoutSettings.appContainerHeight = metrics.HeightPixels / metrics.Density;

            AppResourceTexts.SetResourceManager("AppResourcesText.Velsazo");

            // Querformat nur, solange ein Video läuft (App.SetScreenOrientation).
            MessagingCenter.Subscribe<App, bool>(this, App.ScreenOrientationMessage, (app, allowLandscape) =>
                RequestedOrientation = allowLandscape ? ScreenOrientation.Unspecified : ScreenOrientation.Portrait);

            LoadApplication(new App());
        }
    }
}
