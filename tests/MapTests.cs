/*
 * Exercises the Android map renderer for MapViewRender, which shows pins, routes and tiles on a
 * GoogleMap. Covered are marker clustering by zoom, icon loading and caching, info-window clicks,
 * routes as polylines, single-marker mode, static maps, base-map tile overlays, the zoom cap and
 * the two tile providers. Show renders the element, keeps its renderer in a field and returns the
 * GoogleMap at zoom 10. Each test then assigns element properties such as pinData, routesData or
 * markerData and asserts on the markers, polylines and overlays the map holds afterwards. Icon
 * tests write minimal image headers under Home and pass them as file URIs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.Res;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZenteRo.Shared;

namespace ZenteRo.Tests
{
    /// <summary>
    /// The static MapViewRenderer.shouldCluster_zoom is shared by all renderers, so zoom changes in
    /// one test are visible through that field in others.
    /// </summary>
    public class MapTests : AppTest
    {
        /// <summary>
        /// Overwritten by each Show call; holds the renderer of the map shown most recently.
        /// </summary>
        MapViewRenderer renderer;

        /// <summary>The map of a rendered MapViewRender, ready (through the main queue), at zoom 10.</summary>
        GoogleMap Show(MapViewRender map)
        {
            renderer = (MapViewRenderer)Render(map);
            var google = renderer.Control.Map;
            google.MoveCamera(CameraUpdateFactory.ZoomTo(10));
            return google;
        }

        /// <summary>
        /// ClickActionData is set to the title, so click tests can tell which pin was delivered.
        /// </summary>
        static mapViewDataPin Pin(double lat, double lon, string title = null, string icon = null) =>
            new mapViewDataPin { Latitude = lat, Longitude = lon, PinTitle = title, PinIcon = icon, ClickActionData = title };

        /// <summary>
        /// Writes a fixed 16-byte prefix followed by the width and the height as 4-byte integers,
        /// each reversed from BitConverter's order, to a file in Home. On a little-endian host this
        /// puts the most significant byte first. Returns the file's URI for use as a pin icon.
        /// </summary>
        string Png(string name, int width, int height)
        {
            var bytes = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }
                .Concat(BitConverter.GetBytes(width).Reverse()).Concat(BitConverter.GetBytes(height).Reverse()).ToArray();
            var path = Path.Combine(Home, name);
            File.WriteAllBytes(path, bytes);
            return new Uri(path).AbsoluteUri;
        }

        [Fact]
        public void PinsAreClusteredBelowZoom19AndShownSingly()
        {
            var map = new MapViewRender();
            var google = Show(map);
            // The four near pins are 0.001 degrees of longitude apart. The fifth pin is far away
            // and typed as a transformer pin.
            var near = Enumerable.Range(0, 4).Select(i => Pin(52.5, 13.4 + i * 0.001, "near" + i)).ToList();
            var far = Pin(48.1, 11.5, "far");
            far.TypeOfPin = mapViewDataPin.PinType.TransformerPin;

            map.pinData = near.Append(far).ToList();

            // At zoom 10 the four near pins collapse into one cluster marker titled with its
            // count, "4". The lone far pin stays single and gets the green hue of its pin type.
            Assert.Equal(new[] { "4", "far" }, google.Markers.Select(m => m.Title).OrderBy(t => t));
            Assert.Equal(BitmapDescriptorFactory.HueGreen, google.Markers.Single(m => m.Title == "far").Icon.Hue);

            // At zoom 19 clustering stops, every pin gets its own marker, and ordinary pins use
            // the red hue.
            google.MoveCamera(CameraUpdateFactory.ZoomTo(19));
            Assert.Equal(new[] { "far", "near0", "near1", "near2", "near3" }, google.Markers.Select(m => m.Title).OrderBy(t => t));
            Assert.Equal(BitmapDescriptorFactory.HueRed, google.Markers.Single(m => m.Title == "near0").Icon.Hue);

            // Assigning a new list replaces all earlier markers, cluster markers included.
            map.pinData = new List<mapViewDataPin> { Pin(50, 8, "neu") };
            Assert.Equal("neu", google.Markers.Single().Title);
        }

        [Fact]
        public void PinIconsAreLoadedScaledAndSharedPerFile()
        {
            var map = new MapViewRender();
            var google = Show(map);
            // The 200x100 and 100x200 icons need scaling; the 100x50 icon already fits.
            string wide = Png("wide.png", 200, 100), tall = Png("tall.png", 100, 200), fitting = Png("fitting.png", 100, 50);

            map.pinData = new List<mapViewDataPin> { Pin(52.5, 13.4, "a", wide), Pin(48.1, 11.5, "b", tall), Pin(50.1, 8.6, "c", wide), Pin(51, 7, "d", fitting) };
            // Icons load asynchronously, so the looper is drained until every marker has an icon
            // with a width.
            Android.OS.Looper.Drain(() => google.Markers.All(m => m.Icon.Width > 0));

            var icons = google.Markers.ToDictionary(m => m.Title, m => m.Icon);
            // Scaling keeps the aspect ratio and limits the longer side to 100: 200x100 becomes
            // 100x50, 100x200 becomes 50x100, and 100x50 stays as it is.
            Assert.Equal((100, 50), (icons["a"].Width, icons["a"].Height));
            Assert.Equal((50, 100), (icons["b"].Width, icons["b"].Height));
            // Pins using the same file share one descriptor instance. The three distinct files
            // leave three entries in Home/.config/cache.
            Assert.Same(icons["a"], icons["c"]);
            Assert.Equal((100, 50), (icons["d"].Width, icons["d"].Height));
            Assert.Equal(3, Directory.GetFiles(Path.Combine(Home, ".config", "cache")).Length);

            // Removing the map from the page disposes the element, frees the shared icon's native
            // handle and clears all markers.
            Root.Children.Remove(map);
            Assert.True(map.IsDisposed);
            Assert.Equal(IntPtr.Zero, icons["a"].Handle);
            Assert.Empty(google.Markers);
        }

        [Fact]
        public void InfoWindowOfPinMarkerCallsPinClick()
        {
            var map = new MapViewRender();
            var google = Show(map);
            string clicked = null;
            map.PinClicked += (sender, data) => clicked = data;
            // Four pins at the same spot form a cluster marker titled "4"; the far pin is a normal
            // marker.
            map.pinData = Enumerable.Range(0, 4).Select(i => Pin(52.5, 13.4 + i * 0.001, "cluster")).Append(Pin(48.1, 11.5, "far")).ToList();
            var pin = google.Markers.Single(m => m.Title == "far");

            // Clicking a pin marker toggles its info window: the first click opens it, the second
            // closes it.
            google.ClickMarker(pin);
            Assert.True(pin.IsInfoWindowShown);
            google.ClickMarker(pin);
            Assert.False(pin.IsInfoWindowShown);

            // The cluster's info window raises nothing. A single pin's info window raises
            // PinClicked with that pin's ClickActionData.
            google.ClickInfoWindow(google.Markers.Single(m => m.Title == "4"));
            Assert.Null(clicked);
            google.ClickInfoWindow(pin);
            Assert.Equal("far", clicked);
        }

        [Fact]
        public void FirstRouteBecomesBluePolyline()
        {
            var map = new MapViewRender();
            var google = Show(map);

            // Two routes are given, but only the first becomes a polyline.
            map.routesData = new List<List<mapViewDataPin>> { new List<mapViewDataPin> { Pin(52.5, 13.4), Pin(52.6, 13.5) }, new List<mapViewDataPin> { Pin(1, 1) } };

            var line = google.Polylines.Single();
            Assert.Equal(new[] { new LatLng(52.5, 13.4), new LatLng(52.6, 13.5) }, line.Points);
            // Expected style: the Xamarin.Forms blue, a width of 3 and a z-index of 1000.
            Assert.Equal((int)Xamarin.Forms.Color.Blue.ToAndroid(), line.Color);
            Assert.Equal((3f, 1000f), (line.Width, line.ZIndex));

            // A new route list replaces the line's points. An empty list leaves no points on any
            // polyline, whether or not a polyline object remains.
            map.routesData = new List<List<mapViewDataPin>> { new List<mapViewDataPin> { Pin(1, 1), Pin(2, 2) } };
            Assert.Equal(new[] { new LatLng(1, 1), new LatLng(2, 2) }, google.Polylines.Single().Points);
            map.routesData = new List<List<mapViewDataPin>>();
            Assert.Empty(google.Polylines.SelectMany(p => p.Points));
        }

        [Fact]
        public void MarkerModePlacesOneMarkerWithoutInfoWindows()
        {
            // With UseMapMarker, a tap on the map places a single marker.
            var map = new MapViewRender { UseMapMarker = true };
            var google = Show(map);

            // Each tap moves that one marker and writes its position back to markerData, so after
            // two taps only the second position remains.
            google.Click(new LatLng(52.5, 13.4));
            google.Click(new LatLng(48.1, 11.5));
            Assert.Equal(new LatLng(48.1, 11.5), google.Markers.Single().Position);
            Assert.Equal((48.1, 11.5), (map.markerData.Latitude, map.markerData.Longitude));

            // In this mode, clicking the marker shows no info window.
            google.ClickMarker(google.Markers.Single());
            Assert.False(google.Markers.Single().IsInfoWindowShown);

            // Setting markerData from code moves the marker; setting it to null removes the
            // marker.
            map.markerData = Pin(50, 8);
            Assert.Equal(new LatLng(50, 8), google.Markers.Single().Position);
            map.markerData = null;
            Assert.Empty(google.Markers);
        }

        [Fact]
        public void StaticMapHasNoGesturesAndForwardsTaps()
        {
            // On a static map, the requested zoom controls stay on, while all gestures, the
            // location button, the toolbar and the compass are turned off.
            var map = new MapViewRender { ShowAsStaticMap = true, ZoomControlsEnabled = true };
            var google = Show(map);
            EventArgs tapped = null;
            map.MapClicked += (sender, e) => tapped = e;

            // The tap is forwarded through MapClicked with the GoogleMap click arguments, and no
            // marker is placed.
            google.Click(new LatLng(52.5, 13.4));

            var ui = google.UiSettings;
            Assert.True(ui.ZoomControlsEnabled);
            Assert.DoesNotContain(true, new[] { ui.ZoomGesturesEnabled, ui.TiltGesturesEnabled, ui.ScrollGesturesEnabled, ui.RotateGesturesEnabled, ui.MyLocationButtonEnabled, ui.MapToolbarEnabled, ui.CompassEnabled });
            Assert.Equal(new LatLng(52.5, 13.4), ((GoogleMap.MapClickEventArgs)tapped).Point);
            Assert.Empty(google.Markers);
        }

        [Fact]
        public void BaseMapOverlayFollowsShowBaseMapAndMapType()
        {
            var map = new MapViewRender { MapType = MapType.Satellite };
            var google = Show(map);
            // Without the base map, the element's Satellite type maps straight to the satellite
            // GoogleMap type.
            Assert.Equal(GoogleMap.MapTypeSatellite, google.MapType);

            // Turning the base map on for a satellite map sets the type to None and adds one tile
            // overlay. Its provider fills {z}, {x} and {y} in basemapUrl. GetTileUrl takes x, y
            // and zoom, so (10,12,5) gives z=5, x=10, y=12.
            map.ShowBaseMap = true;
            Assert.Equal(GoogleMap.MapTypeNone, google.MapType);
            var provider = (CustomUrlTileProvider)google.TileOverlays.Single().TileProvider;
            Assert.Equal(AppResourceTexts.basemapUrl.Replace("{z}", "5").Replace("{x}", "10").Replace("{y}", "12"), provider.GetTileUrl(10, 12, 5).ToString());

            // Turning the base map off removes the overlay and restores the satellite type.
            map.ShowBaseMap = false;
            Assert.Empty(google.TileOverlays);
            Assert.Equal(GoogleMap.MapTypeSatellite, google.MapType);

            // The overlay is used only with Satellite: with Street or Hybrid there is no overlay
            // even while ShowBaseMap is true, and the map type follows the element. A map created
            // with both settings already on starts as type None.
            map.ShowBaseMap = true;
            map.MapType = MapType.Street;
            Assert.Empty(google.TileOverlays);
            Assert.Equal(GoogleMap.MapTypeNormal, google.MapType);
            map.MapType = MapType.Hybrid;
            Assert.Equal(GoogleMap.MapTypeHybrid, google.MapType);
            Assert.Equal(GoogleMap.MapTypeNone, Show(new MapViewRender { MapType = MapType.Satellite, ShowBaseMap = true }).MapType);
        }

        [Fact]
        public void ZoomIsCappedAt19Point9()
        {
            var google = Show(new MapViewRender());

            // Each camera move updates the static shouldCluster_zoom. A zoom above 19.9 is pulled
            // back to 19.9, both on the camera and in that field.
            google.MoveCamera(CameraUpdateFactory.ZoomTo(18.5f));
            Assert.Equal(18.5f, MapViewRenderer.shouldCluster_zoom);
            google.MoveCamera(CameraUpdateFactory.ZoomTo(20.3f));
            Assert.Equal(19.9f, google.CameraPosition.Zoom);
            Assert.Equal(19.9f, MapViewRenderer.shouldCluster_zoom);
        }

        [Fact]
        public void TilesComeFromTemplateAssetsOrUrl()
        {
            // A template with a scheme is filled in as a URL; a template without one yields null.
            Assert.Equal("https://tiles.test/5/10/12.png", new CustomUrlTileProvider(256, 256, "https://tiles.test/{z}/{x}/{y}.png").GetTileUrl(10, 12, 5).ToString());
            Assert.Null(new CustomUrlTileProvider(256, 256, "tiles/{z}/{x}/{y}.png").GetTileUrl(10, 12, 5));

            // Tile 5/10/12 exists both in the assets and on the file-based server, 5/10/13 only on
            // the server, and 5/10/14 nowhere. The provider prefers the asset (byte 1 over 2),
            // falls back to basemapUrl (byte 3), and returns null when neither source has the
            // tile.
            var assets = Directory.CreateDirectory(Path.Combine(Home, "assets", "map", "5", "10")).FullName;
            var server = Directory.CreateDirectory(Path.Combine(Home, "server", "5", "10")).FullName;
            File.WriteAllBytes(Path.Combine(assets, "12.png"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(server, "12.png"), new byte[] { 2 });
            File.WriteAllBytes(Path.Combine(server, "13.png"), new byte[] { 3 });
            AppResourceTexts.basemapUrl = new Uri(Path.Combine(Home, "server")).AbsoluteUri + "/{z}/{x}/{y}.png";
            var root = AssetManager.Root;
            // The asset root is redirected for the provider and restored in the finally block.
            AssetManager.Root = Path.Combine(Home, "assets");
            try
            {
                var tiles = new CustomMapTileProvider(Activity.Assets);
                Assert.Equal(new byte[] { 1 }, tiles.GetTile(10, 12, 5).Data);
                Assert.Equal(new byte[] { 3 }, tiles.GetTile(10, 13, 5).Data);
                Assert.Null(tiles.GetTile(10, 14, 5));
            }
            finally
            {
                AssetManager.Root = root;
            }
        }
    }
}
