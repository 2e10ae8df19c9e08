using System;
using System.IO;
using System.Linq;
using Android.OS;
using Velsazo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// The platform, the main queue and the app's statics are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenteRo.Tests
{
    /// <summary>Each test: fresh app folders, a 1080x1920 device on API 28, MainActivity launched as Android does.</summary>
    public abstract class AppTest
    {
        protected readonly string Home = Directory.CreateTempSubdirectory("velsazo").FullName;
        protected readonly MainActivity Activity;

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Directory.CreateDirectory(Path.Combine(Home, ".config"));
            Build.VERSION.SdkInt = BuildVersionCodes.P;
            var display = Android.Content.Res.Resources.System.DisplayMetrics;
            (display.Density, display.WidthPixels, display.HeightPixels) = (2, 1080, 1920);
            Looper.Drain();
            Activity = Android.App.Activity.Launch<MainActivity>();
            Looper.Drain();
        }

        /// <summary>The content of the app's MainPage, its view with the given StyleId, and that view's native visibility.</summary>
        protected static AbsoluteLayout Root => (AbsoluteLayout)((ZenteRo.views.MainPage)Application.Current.MainPage).Content;
        protected static View OnMainPage(string styleId) => Root.Children.Single(c => c.StyleId == styleId);
        protected static Android.Views.ViewStates OnScreen(string styleId) => Platform.GetRenderer(OnMainPage(styleId)).View.Visibility;

        /// <summary>The view put on MainPage's layout, with queued work run, and its renderer.</summary>
        protected static IVisualElementRenderer Render(View view)
        {
            Root.Children.Add(view);
            Looper.Drain();
            return Platform.GetRenderer(view);
        }
    }
}
