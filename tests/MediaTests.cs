/*
 * Covers the media views. The PDF web view downloads a file and opens it in a bundled viewer. The
 * ZXing scanner delivers decoded codes. The video player keeps one static MediaPlayer across
 * rotations and full-screen moves. The Wikitude AR view receives pins, locations and marker
 * clicks. Asynchronous work is awaited with Looper.Drain, often with a condition marking the end
 * of a download, the start of playback or an alert. Several tests drive the activity directly
 * (pause, resume, configuration changes) and check static state on VideoViewRenderer, so the video
 * tests release the player and restore changed source sizes before they finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Wikitude.Architect;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZenteRo.Shared;
using ZenteRo.views;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;

namespace ZenteRo.Tests
{
    public class MediaTests : AppTest
    {
        // ---- J15: PDF ----

        [Fact]
        public void PdfIsDownloadedIntoPersonalAndOpenedInViewer()
        {
            // The source PDF is a local file given as a file URI. A differently named older file
            // already sits in Documents/PDF; afterwards only one file may remain there, holding
            // the new content.
            var pdf = Path.Combine(Home, "plan.pdf");
            File.WriteAllText(pdf, "%PDF-1.4");
            var folder = Directory.CreateDirectory(Path.Combine(Home, "Documents", "PDF")).FullName;
            File.WriteAllText(Path.Combine(folder, "thePDFDocument.pdf1"), "old");

            var control = ((WebViewRenderer)Render(new PdfWebViewRender { Uri = new Uri(pdf).AbsoluteUri })).Control;
            // The download runs asynchronously, so the looper is drained until the web view has a
            // URL.
            Looper.Drain(() => control.Url != null);

            var file = Directory.GetFiles(folder).Single();
            Assert.StartsWith("thePDFDocument.pdf", Path.GetFileName(file));
            Assert.Equal("%PDF-1.4", File.ReadAllText(file));
            // The viewer page from the app assets is opened with the stored file's path as its
            // file parameter. File access from file URLs is allowed, while universal access stays
            // off.
            Assert.Equal("file:///android_asset/pdfjs/web/viewer.html?file=" + file, control.Url);
            Assert.Equal((true, false), (control.Settings.AllowFileAccessFromFileURLs, control.Settings.AllowUniversalAccessFromFileURLs));
        }

        [Fact]
        public void FailedPdfDownloadShowsErrorDialog()
        {
            // A URI to a file that does not exist makes the download fail.
            var control = ((WebViewRenderer)Render(new PdfWebViewRender { Uri = new Uri(Path.Combine(Home, "missing.pdf")).AbsoluteUri })).Control;
            Looper.Drain(() => Activity.Alerts.Any());

            var alert = Activity.Alerts.Single();
            // The failure shows exactly one alert, with the error title, the could-not-load
            // message and an OK button, and the web view loads nothing. The alert is answered so
            // that no dialog stays pending.
            Assert.Equal((AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, "OK"), (alert.Title, alert.Message, alert.Cancel));
            Assert.Null(control.Url);
            alert.SetResult(false);
        }

        // ---- J16: QR codes ----

        static (byte[] Luminance, int Width, int Height) Frame(string text, BarcodeFormat format)
        {
            // Encodes text as a 200x200 barcode matrix and turns it into an 8-bit luminance frame
            // in row order, with 0 for set modules and 255 for unset ones. This is the frame form
            // that OnPreviewFrame takes together with width and height.
            var matrix = new BarcodeWriterGeneric { Format = format, Options = new EncodingOptions { Width = 200, Height = 200 } }.Encode(text);
            var luminance = new byte[matrix.Width * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    luminance[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;
            return (luminance, matrix.Width, matrix.Height);
        }

        [Fact]
        public void QrCodeIsDeliveredOncePerScanAndScanningFollowsVisibility()
        {
            var scanner = new QrScanRender();
            var scanned = new List<string>();
            scanner.Scanned += (sender, result) => scanned.Add(result.Text);
            var renderer = (QrScanRenderer)Render(scanner);
            var camera = (ZXingSurfaceView)renderer.Control;
            var (frame, width, height) = Frame("ZR-4711", BarcodeFormat.QR_CODE);

            // The same frame arrives twice but Scanned fires only once, so a scan delivers its
            // result a single time.
            camera.OnPreviewFrame(frame, width, height);
            camera.OnPreviewFrame(frame, width, height);
            Looper.Drain();
            Assert.Equal(new[] { "ZR-4711" }, scanned);

            // Hiding and showing again resumes scanning, and hiding stops it. Removing the element
            // from the page stops scanning even while the element is visible.
            scanner.IsVisible = false;
            scanner.IsVisible = true;
            Assert.True(camera.IsScanning);
            scanner.IsVisible = false;
            Assert.False(camera.IsScanning);
            scanner.IsVisible = true;
            Root.Children.Remove(scanner);
            Assert.False(camera.IsScanning);
        }

        [Fact]
        public void ScanFormatsDefaultToQrOnly()
        {
            // A CODE_128 frame is ignored by a scanner with the default formats and decoded by one
            // whose Formats lists CODE_128.
            var (frame, width, height) = Frame("4711", BarcodeFormat.CODE_128);
            // Renders a fresh scanner, feeds it the frame and drains queued work. Returns the text
            // reported through Scanned, or null if nothing was reported.
            string Scan(QrScanRender scanner)
            {
                string text = null;
                scanner.Scanned += (sender, result) => text = result.Text;
                ((ZXingSurfaceView)((QrScanRenderer)Render(scanner)).Control).OnPreviewFrame(frame, width, height);
                Looper.Drain();
                return text;
            }

            Assert.Null(Scan(new QrScanRender()));
            Assert.Equal("4711", Scan(new QrScanRender { Formats = new List<BarcodeFormat> { BarcodeFormat.CODE_128 } }));
        }

        // ---- J17: video ----

        (VideoViewRender Video, VideoViewRenderer Renderer) PlayVideo(StackLayout holder)
        {
            // Adds the video to holder, puts holder on the root page and waits until the static
            // player is playing. The renderer is looked up only afterwards, so the caller gets the
            // one in use once playback has started.
            var video = new VideoViewRender { FileSource = "file:///sdcard/intro.mp4" };
            holder.Children.Add(video);
            Root.Children.Add(holder);
            Looper.Drain(() => VideoViewRenderer._mediaPlayer?.IsPlaying == true);
            return (video, (VideoViewRenderer)Platform.GetRenderer(video));
        }

        [Fact]
        public void VideoPlaysFittedGoesFullScreenAndIsReleased()
        {
            // Portrait is requested first, so the test can see it change to Unspecified while
            // playing and return to Portrait after release.
            Activity.RequestedOrientation = ScreenOrientation.Portrait;
            var holder = new StackLayout();
            var (video, renderer) = PlayVideo(holder);
            var player = VideoViewRenderer._mediaPlayer;
            var texture = (TextureView)renderer.Control.GetChildAt(0);
            // The controller is read from the renderer's private _mediaController field by
            // reflection.
            var controller = (MediaController)typeof(VideoViewRenderer).GetField("_mediaController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);

            Assert.True(Activity.Window.Flags.HasFlag(WindowManagerFlags.KeepScreenOn));
            Assert.Equal("file:///sdcard/intro.mp4", player.DataSource.ToString());
            // On the 1080 px wide portrait display, the 1920x1080 source is fitted by width: 1080
            // wide and 1080*1080/1920 = 607.5, truncated to 607, high. The element's HeightRequest
            // becomes 303.
            Assert.Equal((1080, 607), (renderer.Control.LayoutParameters.Width, renderer.Control.LayoutParameters.Height));
            Assert.Equal(303, video.HeightRequest);
            // The renderer serves as the controller's player, and the texture view is its anchor.
            Assert.Equal((renderer, texture), (controller.MediaPlayer, controller.Anchor));
            Assert.Equal(ScreenOrientation.Unspecified, Activity.RequestedOrientation);

            // A touch on the texture shows the controller, and a scroll notification hides it.
            // Play/pause toggles playback, and moving the seek bar to 350 lands the player at
            // 42000 ms.
            texture.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 10, 10, 0));
            Assert.True(controller.IsShown);
            video.SendScrollTo();
            Assert.False(controller.IsShown);
            controller.PressPlayPause();
            Assert.False(player.IsPlaying);
            controller.PressPlayPause();
            controller.SeekBarTo(350);
            Assert.Equal((true, 42000), (player.IsPlaying, player.CurrentPosition));

            // Rotating to landscape, with the display swapped to 1920x1080, moves the video out of
            // holder onto the root page at appContainerWidth. The same player keeps playing.
            Resources.System.DisplayMetrics.WidthPixels = 1920;
            Resources.System.DisplayMetrics.HeightPixels = 1080;
            Activity.OnConfigurationChanged(new Configuration { Orientation = Android.Content.Res.Orientation.Landscape });
            Looper.Drain();
            Assert.Contains(video, Root.Children);
            Assert.Equal(LayoutSettings.appContainerWidth, video.WidthRequest);
            Assert.Same(player, VideoViewRenderer._mediaPlayer);
            Assert.True(player.IsPlaying);

            // Back in portrait the renderer is looked up again. The video returns to holder at its
            // fitted 1080x607 size, and the player keeps playing on a new surface.
            var surface = player.Surface;
            (Resources.System.DisplayMetrics.WidthPixels, Resources.System.DisplayMetrics.HeightPixels) = (1080, 1920);
            Activity.OnConfigurationChanged(new Configuration { Orientation = Android.Content.Res.Orientation.Portrait });
            Looper.Drain();
            renderer = (VideoViewRenderer)Platform.GetRenderer(video);
            Assert.Same(holder, video.Parent);
            Assert.Equal((1080, 607), (renderer.Control.LayoutParameters.Width, renderer.Control.LayoutParameters.Height));
            Assert.Same(player, VideoViewRenderer._mediaPlayer);
            Assert.True(player.IsPlaying);
            Assert.NotSame(surface, player.Surface);

            // Releasing while in landscape frees the player and clears the static field. It also
            // removes the full-screen video from the root and restores the Portrait orientation
            // requested before playback.
            Activity.OnConfigurationChanged(new Configuration { Orientation = Android.Content.Res.Orientation.Landscape });
            Looper.Drain();
            Assert.Same(Root, video.Parent);
            video.SendReleasePlayer();
            Assert.True(player.IsReleased);
            Assert.False(player.IsPlaying);
            Assert.Null(VideoViewRenderer._mediaPlayer);
            Assert.DoesNotContain(video, Root.Children);
            Assert.Equal(ScreenOrientation.Portrait, Activity.RequestedOrientation);
        }

        [Fact]
        public void TallVideoIsFittedByHeight()
        {
            (MediaPlayer.SourceVideoWidth, MediaPlayer.SourceVideoHeight) = (1000, 2000);
            try
            {
                var (video, renderer) = PlayVideo(new StackLayout());
                // A 1000x2000 source on the 1080x1920 portrait display is limited by height: 1920
                // high and 1920*1000/2000 = 960 wide.
                Assert.Equal((960, 1920), (renderer.Control.LayoutParameters.Width, renderer.Control.LayoutParameters.Height));
                // Releases the static player so that the next test starts without one.
                video.SendReleasePlayer();
            }
            finally
            {
                (MediaPlayer.SourceVideoWidth, MediaPlayer.SourceVideoHeight) = (1920, 1080);
            }
        }

        [Fact]
        public void SurfaceDestroyedOutsideLayoutChangeReleasesPlayer()
        {
            var holder = new StackLayout();
            var (video, renderer) = PlayVideo(holder);
            var player = VideoViewRenderer._mediaPlayer;

            // Pausing the activity destroys the surface outside a layout change, which releases
            // the player. Resuming creates a new player and starts it.
            Activity.Pause();
            Assert.True(player.IsReleased);
            Activity.Resume();
            Looper.Drain(() => VideoViewRenderer._mediaPlayer?.IsPlaying == true);
            Assert.NotSame(player, player = VideoViewRenderer._mediaPlayer);
            // Rotations also destroy surfaces, but as part of a layout change, so the new player
            // must survive both turns and keep playing.
            foreach (var turn in new[] { Android.Content.Res.Orientation.Landscape, Android.Content.Res.Orientation.Portrait })
            {
                Activity.OnConfigurationChanged(new Configuration { Orientation = turn });
                Looper.Drain();
            }
            Assert.True(VideoViewRenderer._mediaPlayer == player && player.IsPlaying);

            // Removing the holder releases the player, clears _videoElementParent and drops the
            // keep-screen-on flag.
            Root.Children.Remove(holder);

            Assert.True(player.IsReleased);
            Assert.Null(VideoViewRenderer._videoElementParent);
            Assert.False(Activity.Window.Flags.HasFlag(WindowManagerFlags.KeepScreenOn));
            video.SendReleasePlayer();
        }

        // ---- J18: AR view ----

        LocationManager Locations(params string[] enabled)
        {
            // Limits the activity's location service to exactly the given enabled providers, with
            // no last known locations. Sets ArchitectView.SupportedFeatures to 1; the no-AR test
            // sets 2 after calling this.
            var locations = (LocationManager)Activity.GetSystemService(Context.LocationService);
            locations.EnabledProviders.Clear();
            locations.EnabledProviders.UnionWith(enabled);
            locations.LastKnown.Clear();
            ArchitectView.SupportedFeatures = 1;
            return locations;
        }

        static WikitudeRender Ar(List<string> clicked)
        {
            // Three pins; C has no ClickActionData.
            var ar = new WikitudeRender
            {
                pins = new List<mapViewDataPin>
                {
                    new mapViewDataPin { Latitude = 52.5, Longitude = 13.4, PinTitle = "A", ClickActionData = "a" },
                    new mapViewDataPin { Latitude = 52.6, Longitude = 13.5, PinTitle = "B", ClickActionData = "b" },
                    new mapViewDataPin { Latitude = 52.7, Longitude = 13.6, PinTitle = "C" }
                }
            };
            // Every PinClicked payload is collected in arrival order.
            ar.PinClicked += (sender, data) => clicked.Add(data);
            return ar;
        }

        [Fact]
        public void ArViewGetsPinsWorldLocationAndMarkerClicks()
        {
            var locations = Locations(LocationManager.GpsProvider);
            // GPS is the enabled provider, but the last known fix comes from the network provider;
            // the view still starts at that 52.5/13.4 fix with accuracy 30.
            locations.LastKnown[LocationManager.NetworkProvider] = new Location(LocationManager.NetworkProvider) { Latitude = 52.5, Longitude = 13.4, Accuracy = 30 };
            var clicked = new List<string>();
            var ar = Ar(clicked);
            var renderer = (WikitudeRenderer)Render(ar);
            var view = (ArchitectView)renderer.Control;

            // On render the view goes through create, postcreate and resume. It receives the pins
            // once, as JSON, through a single assignPins call, and loads the wikitude/index.html
            // world.
            Assert.Equal(new[] { "create", "postcreate", "resume" }, view.Lifecycle);
            Assert.Equal("YOUR_WIKITUDE_LICENSE_KEY", view.Configuration.LicenseKey);
            Assert.Equal(new[] { "assignPins(" + ar.JsonPins + ");" }, view.JavaScript);
            Assert.Contains("\"PinTitle\":\"B\"", ar.JsonPins);
            Assert.Equal("wikitude/index.html", view.World);
            Assert.Equal((52.5, 13.4, 30f), view.Location);
            // The renderer itself listens for GPS updates and passes each delivered location to
            // the view.
            Assert.Contains((LocationManager.GpsProvider, (ILocationListener)renderer), locations.Requests);
            locations.Deliver(new Location(LocationManager.GpsProvider) { Latitude = 48.1, Longitude = 11.5, Accuracy = 5 });
            Assert.Equal((48.1, 11.5, 5f), view.Location);

            // Marker ids index into pins. Id 1 is B and reports "b". Id 3 lies past the three
            // pins, and id 2 is C, which has no ClickActionData, so neither is reported.
            foreach (var id in new[] { "1", "3", "2" }) view.SendJSONObject("{\"name\":\"markerselected\",\"id\":\"" + id + "\"}");
            Assert.Equal(new[] { "b" }, clicked);

            // Visibility drives both the view lifecycle and the location subscription. Hiding
            // pauses the view and unregisters the listener; showing resumes it and registers the
            // listener again.
            ar.IsVisible = false;
            Assert.Equal("pause", view.Lifecycle.Last());
            Assert.DoesNotContain(locations.Requests, r => r.Listener == renderer);
            ar.IsVisible = true;
            Assert.Equal("resume", view.Lifecycle.Last());
            Assert.Contains(locations.Requests, r => r.Listener == renderer);

            // Removal pauses and then destroys the view and unregisters the listener. Later marker
            // messages are no longer reported.
            Root.Children.Remove(ar);
            Assert.Equal(new[] { "pause", "destroy" }, view.Lifecycle.TakeLast(2));
            Assert.DoesNotContain(locations.Requests, r => r.Listener == renderer);
            view.SendJSONObject("{\"name\":\"markerselected\",\"id\":\"0\"}");
            Assert.Equal(new[] { "b" }, clicked);
        }

        [Fact]
        public void NetworkOnlyIsUsedAndNoProviderAsksForGps()
        {
            // With only the network provider enabled, the renderer subscribes to it and shows no
            // alert.
            var locations = Locations(LocationManager.NetworkProvider);
            var renderer = Render(Ar(new List<string>()));
            Assert.Contains((LocationManager.NetworkProvider, (ILocationListener)renderer), locations.Requests);
            Assert.Empty(Activity.Alerts);

            ArchitectView view = null;
            // With no provider enabled, rendering shows an alert asking to enable GPS. Answering
            // false starts nothing; answering true starts the location-source settings screen
            // once.
            foreach (var ok in new[] { false, true })
            {
                Locations();
                Activity.Alerts.Clear();
                view = (ArchitectView)((WikitudeRenderer)Render(Ar(new List<string>()))).Control;
                Looper.Drain(() => Activity.Alerts.Any());
                var alert = Activity.Alerts.Single();
                Assert.Equal((AppResourceTexts.dlgTitleGps, AppResourceTexts.dlgErrEnableGps), (alert.Title, alert.Message));
                alert.SetResult(ok);
                Looper.Drain();
                Assert.Equal(ok ? 1 : 0, Activity.StartedActivities.Count(i => i.Action == Android.Provider.Settings.ActionLocationSourceSettings));
            }

            // When GPS is enabled later, the last created view takes the GPS last known fix at
            // once and then follows delivered updates.
            locations.LastKnown[LocationManager.GpsProvider] = new Location(LocationManager.GpsProvider) { Latitude = 48.1, Longitude = 11.5, Accuracy = 5 };
            locations.Enable(LocationManager.GpsProvider);
            Assert.Equal((48.1, 11.5, 5f), view.Location);
            locations.Deliver(new Location(LocationManager.GpsProvider) { Latitude = 48.2, Longitude = 11.6, Accuracy = 4 });
            Assert.Equal((48.2, 11.6, 4f), view.Location);
        }

        [Fact]
        public void DeviceWithoutArFeatureGetsNoArView()
        {
            Locations(LocationManager.GpsProvider);
            // With SupportedFeatures 2 in place of 1, the renderer creates no native view.
            ArchitectView.SupportedFeatures = 2;

            Assert.Null(((WikitudeRenderer)Render(Ar(new List<string>()))).Control);
        }
    }
}
