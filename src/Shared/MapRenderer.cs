/*
 * Renders a Xamarin.Forms map on Android through Google Maps, configuring gestures, click handlers
 * and an optional tile base map from the Forms element once the native map is ready. After that it
 * reacts to property changes. Pin data becomes cluster items handed to a ClusterManager, whose
 * nested renderer applies each item's icon and title and records the native marker id so that an
 * info window click can be traced back to its pin. Pin icons given as URLs load asynchronously
 * through CachedImage and are scaled and cached per file name. A static zoom value written by the
 * camera-change handler decides whether clusters may be drawn. Two tile providers build tiles from
 * a URL template with {z}, {x} and {y} placeholders, and one of them tries bundled asset files
 * first.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Content;
using Java.IO;
using Android.Gms.Maps.Utils;
using ZenteRo.Shared;
using System.Collections.Generic;
using Android.Runtime;
using Android.Graphics;
using ILogger = ZenteRo.Logger.ILogger;
using mtesting.Xamarin.Droid;
using Com.Google.Maps.Android.Clustering;
using Java.Lang;
using System.Linq;
using Com.Google.Maps.Android.Clustering.View;
using Android.App;
using Java.Net;

[assembly: ExportRenderer(typeof(MapViewRender), typeof(MapViewRenderer))]
namespace ZenteRo.Shared
{
    /// <summary>
    /// Keeps formsMap, assigned in OnElementChanged, as the source of every setting. The markers
    /// and bitmaps dictionaries are created in OnMapReady, so the property-change handlers that use
    /// them depend on the map being ready first.
    /// </summary>
    internal class MapViewRenderer : MapRenderer, IOnMapReadyCallback
    {
        /// <summary>
        /// Draws each cluster item with the icon, title and snippet stored on it, and writes the
        /// resulting marker id back onto the item.
        /// </summary>
        public class ClusterRenderer : DefaultClusterRenderer
        {
            GoogleMap m_map;
            public ClusterRenderer(Activity context, GoogleMap map, ClusterManager clusterManager) 
                : base(context, map, clusterManager)
            {
                m_map = map;
            }

            /// <summary>
            /// The cast assumes that every item is a ClusterItem, which holds for the items added
            /// in OnElementPropertyChanged. For a pin whose icon comes from a URL, Icon is unset
            /// until its image loads, so the marker is drawn with whatever Icon holds at that
            /// moment and is updated later by the AfterLoading handler.
            /// </summary>
            protected override void OnBeforeClusterItemRendered(Java.Lang.Object p0, MarkerOptions markerOptions)
            { 
                ClusterItem itm = (ClusterItem)p0;
                markerOptions.SetIcon(itm.Icon);
                markerOptions.SetSnippet(itm.Snippet);
                markerOptions.SetTitle(itm.Title);
                base.OnBeforeClusterItemRendered(itm, markerOptions);
            }

            protected override void OnClusterRendered(ICluster p0, Marker p1)
            {
                base.OnClusterRendered(p0, p1);
            }

            /// <summary>
            /// This runs each time an item gets a new marker, so Id always names the marker most
            /// recently drawn for the item, which is the id that Map_InfoWindowClick compares
            /// against.
            /// </summary>
            protected override void OnClusterItemRendered(Java.Lang.Object p0, Marker p1)
            {
                ((ClusterItem)p0).Id = p1.Id;
                base.OnClusterItemRendered(p0, p1);
            }

            protected override bool ShouldRenderAsCluster(ICluster p0)
            {
                // Clustering is allowed only while the zoom recorded by Map_CameraChange is below
                // 19; for example, 18.5 still clusters, while 19.2 draws every pin on its own.
                return base.ShouldRenderAsCluster(p0) && MapViewRenderer.shouldCluster_zoom < 19;
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so that the clustering library can hold it. It carries the
        /// position and presentation of one pin, plus the id of the marker drawn for it.
        /// </summary>
        public class ClusterItem : Java.Lang.Object, IClusterItem
        {
            public LatLng Position
            {
                get;
                set;
            }

            public string Snippet
            {
                get;
                set;
            }

            public string Title
            {
                get;
                set;
            }

            /// <summary>
            /// Null until OnClusterItemRendered has drawn the item.
            /// </summary>
            public string Id;

            /// <summary>
            /// Set either at creation or later, once the pin's image has loaded and been scaled.
            /// </summary>
            public BitmapDescriptor Icon;

            public ClusterItem(double lat, double lon)
            {
                Position = new LatLng(lat, lon);
                // The coordinates serve as a fallback title (for example "48.1, 11.5", with the
                // culture's decimal separator); OnElementPropertyChanged replaces it with the
                // pin's own title.
                Title = lat.ToString() + ", " + lon.ToString();
            }

            /// <summary>
            /// Constructor used by the Xamarin runtime when it wraps an existing Java instance.
            /// </summary>
            public ClusterItem(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
            {
            }
        }

        private ClusterManager m_ClusterManager;
        MapViewRender formsMap;
        /// <summary>
        /// The single marker used when UseMapMarker is set; it is created on first use and then
        /// moved.
        /// </summary>
        Marker mapMarker;
        /// <summary>
        /// Maps each drawn cluster item to its source pin, so that an info window click can recover
        /// the pin's click data.
        /// </summary>
        Dictionary<ClusterItem, mapViewDataPin> markers;
        /// <summary>
        /// Scaled icon descriptors keyed by image file name, so pins that share an image decode and
        /// scale it only once per pin-data update.
        /// </summary>
        Dictionary<string, BitmapDescriptor> bitmaps;


        public MapViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The base map overlay, or null while no base map is shown.
        /// </summary>
        TileOverlay mSelectedTileOverlay;
        Android.Gms.Maps.Model.Polyline routeLine;

        /// <summary>
        /// Shared by all renderer instances. It starts at 0, so clustering is allowed until the
        /// first camera change reports a real zoom.
        /// </summary>
        public static float shouldCluster_zoom = 0;

        protected override void OnMapReady(GoogleMap map)
        {
            // The base call comes first because the cluster manager and all the settings below are
            // applied to NativeMap.
            base.OnMapReady(map);
            
            m_ClusterManager = new ClusterManager(base.Context, NativeMap);
            // The renderer is attached before any items are added, so every marker goes through
            // ClusterRenderer.
            m_ClusterManager.Renderer = new ClusterRenderer((Android.App.Activity)Xamarin.Forms.Forms.Context, NativeMap, m_ClusterManager);

            // Registering the cluster manager as the camera-idle listener lets it re-cluster after
            // each pan or zoom ends.
            NativeMap.SetOnCameraIdleListener(m_ClusterManager);
            // The dictionaries are created only if they are missing, so a repeated map-ready call
            // keeps the existing entries.
            if (markers == null)
            {
                markers = new Dictionary<ClusterItem, mapViewDataPin>();
            }
            if (bitmaps == null)
            {
                bitmaps = new Dictionary<string, BitmapDescriptor>();
            }
            if (NativeMap != null)
            {
                // formsMap is assigned in OnElementChanged, which runs before the map is ready,
                // so it is expected to be set at this point.
                NativeMap.UiSettings.ZoomControlsEnabled = formsMap.ZoomControlsEnabled;
                // A static map has every gesture and control turned off, and taps are passed on
                // through Map_MapClick.
                if (formsMap.ShowAsStaticMap)
                {
                    NativeMap.UiSettings.ZoomGesturesEnabled = false;
                    NativeMap.UiSettings.TiltGesturesEnabled = false;
                    NativeMap.UiSettings.ScrollGesturesEnabled = false;
                    NativeMap.UiSettings.RotateGesturesEnabled = false;
                    NativeMap.UiSettings.MyLocationButtonEnabled = false;
                    NativeMap.UiSettings.MapToolbarEnabled = false;
                    NativeMap.UiSettings.CompassEnabled = false;

                    NativeMap.MapClick += Map_MapClick;
                }
                // In marker mode a tap places the single marker. Otherwise, tapping a pin toggles
                // its info window, and tapping the info window reports the pin.
                if (formsMap.UseMapMarker)
                {
                    NativeMap.MapClick += Map_MapClick;
                }
                else
                {
                    NativeMap.MarkerClick += Map_MarkerClick;
                    NativeMap.InfoWindowClick += Map_InfoWindowClick;
                }
                if (formsMap.ShowBaseMap)
                {
                    // MapTypeNone hides Google's own tiles, so that only the 256 by 256 tiles
                    // built from basemapUrl are shown.
                    NativeMap.MapType = GoogleMap.MapTypeNone;
                    var mTileProvider = new CustomUrlTileProvider(256, 256, AppResourceTexts.basemapUrl);
                    var tileOverlayOptions = new TileOverlayOptions().InvokeTileProvider(mTileProvider);
                    mSelectedTileOverlay = NativeMap.AddTileOverlay(tileOverlayOptions);
                }
                // Keeps shouldCluster_zoom current and caps the zoom level.
                NativeMap.CameraChange += Map_CameraChange;
            }
        }


        /// <summary>
        /// Pin and route updates apply only outside marker mode, and markerData applies only in
        /// marker mode. MapType and ShowBaseMap changes apply in both modes.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (NativeMap != null)
            {
                if (formsMap != null && !formsMap.UseMapMarker)
                {
                    if (e.PropertyName == "pinData")
                    {
                        // Drawn markers are removed, and the item and pin lookups are emptied, so
                        // no pin from the previous data survives the update.
                        foreach (Marker m in m_ClusterManager.MarkerCollection.Markers)
                        {
                            m.Remove();
                        }
                        markers.Clear();
                        m_ClusterManager.ClearItems();

                        List<ClusterItem> items = new List<ClusterItem>();

                        // The descriptor cache is emptied, so icons for the new data are decoded
                        // again from the cache folder.
                        bitmaps.Clear();
                        if (formsMap.pinData != null)
                        {
                            foreach (mapViewDataPin x in formsMap.pinData)
                            {
                                // NaN means no hue was chosen, so the plain default marker is
                                // used; only TransformerPin sets a hue (green).
                                float color = float.NaN;
                                switch (x.TypeOfPin)
                                {
                                    case (mapViewDataPin.PinType.NormalPin):
                                        break;
                                    case (mapViewDataPin.PinType.TransformerPin):
                                        color = BitmapDescriptorFactory.HueGreen;
                                        break;
                                }

                                var item = new ClusterItem(x.Latitude, x.Longitude);
                                item.Title = x.PinTitle;

                                if (string.IsNullOrEmpty(x.PinIcon))
                                {
                                    item.Icon = float.IsNaN(color) ? BitmapDescriptorFactory.DefaultMarker() : BitmapDescriptorFactory.DefaultMarker(color);
                                }
                                else
                                {
                                    var img = new CachedImage(false, true);
                                    img.Parent = formsMap;

                                    // The handler is attached before UrlSource is assigned, so it
                                    // is already in place when loading starts.
                                    img.AfterLoading += (s, ev) =>
                                    {
                                        // Any failure while building or applying the icon is
                                        // ignored, and the pin keeps the icon it had.
                                        try
                                        {
                                            BitmapDescriptor descriptor;
                                            if (!bitmaps.TryGetValue(img.GetFilename, out descriptor))
                                            {
                                                descriptor = GetScaledMapBitmap(img);
                                                if (descriptor != null)
                                                {
                                                    bitmaps.Add(img.GetFilename, descriptor);
                                                }
                                            }

                                            if (descriptor != null)
                                            {
                                                Marker marker = null;
                                                // The drawn marker is found by an exact position
                                                // match. If the pin is currently inside a cluster,
                                                // no marker matches, and only item.Icon changes,
                                                // which takes effect when the item is next drawn.
                                                // With two pins at the same position, only the first
                                                // marker found is updated.
                                                foreach (Marker m in m_ClusterManager.MarkerCollection.Markers)
                                                {
                                                    if(m.Position.Equals(item.Position))
                                                    {
                                                        marker = m;
                                                        break;
                                                    }
                                                }

                                                item.Icon = descriptor;
                                                if(marker != null)
                                                {
                                                    marker.SetIcon(descriptor);
                                                }
                                            }
                                        }
                                        catch (System.Exception)
                                        {
                                        }
                                    };
                                    // Assigning the source starts the image load that later raises
                                    // AfterLoading.
                                    img.UrlSource = x.PinIcon;
                                }
                                items.Add(item);
                                // Each item is new, so adding it to the dictionary cannot hit a
                                // duplicate key.
                                markers.Add(item, x);
                            }
                            m_ClusterManager.AddItems(items);
                            // Adding items alone does not draw them; Cluster computes the clusters
                            // and renders the markers.
                            m_ClusterManager.Cluster();
                        }
                    }
                    if (e.PropertyName == "routesData" && formsMap.routesData != null)
                    {
                        PolylineOptions options = new PolylineOptions();
                        // Only the first route is drawn, and it replaces the line drawn before; an
                        // empty routesData leaves no route.
                        foreach (mapViewDataPin x in formsMap.routesData.Take(1).SelectMany(r => r))
                        {
                            options.Add(new LatLng(x.Latitude, x.Longitude));
                        }
                        
                        // The previous route is removed before the new line is added, so only one
                        // route is drawn at a time.
                        routeLine?.Remove();
                        routeLine = NativeMap.AddPolyline(options);
                        routeLine.Color = Xamarin.Forms.Color.Blue.ToAndroid();
                        routeLine.Width = 3;
                        // The high z-index keeps the route above overlays that have lower
                        // z-indexes.
                        routeLine.ZIndex = 1000;
                    }
                } else if(formsMap != null && e.PropertyName == "markerData")
                {
                    // A non-null markerData creates or moves the single marker, and null removes
                    // it.
                    if(formsMap.markerData != null)
                    {
                        mapViewDataPin pin = formsMap.markerData;
                        setMarker(new LatLng(pin.Latitude, pin.Longitude));
                    }
                    else
                    {
                        if(mapMarker != null)
                        {
                            mapMarker.Remove();
                            mapMarker = null;
                        }
                    }
                }
                // Choosing Street or Satellite also removes the base map overlay. Other MapType
                // values leave the map unchanged.
                if (formsMap != null && e.PropertyName == "MapType")
                {
                    switch (formsMap.MapType)
                    {
                        case (MapType.Street):
                            NativeMap.MapType = GoogleMap.MapTypeNormal;
                            if (mSelectedTileOverlay != null)
                            {
                                mSelectedTileOverlay.Remove();
                                mSelectedTileOverlay = null;
                            }
                            break;
                        case (MapType.Satellite):
                            NativeMap.MapType = GoogleMap.MapTypeSatellite;
                            if (mSelectedTileOverlay != null)
                            {
                                mSelectedTileOverlay.Remove();
                                mSelectedTileOverlay = null;
                            }
                            break;
                    }
                }
                // Turning the base map off removes the overlay and restores the Google map type
                // chosen by formsMap.MapType.
                if (formsMap != null && e.PropertyName == "ShowBaseMap")
                {
                    if (formsMap.ShowBaseMap)
                    {
                        NativeMap.MapType = GoogleMap.MapTypeNone;
                        var mTileProvider = new CustomUrlTileProvider(256, 256, AppResourceTexts.basemapUrl);
                        var tileOverlayOptions = new TileOverlayOptions().InvokeTileProvider(mTileProvider);
                        mSelectedTileOverlay = NativeMap.AddTileOverlay(tileOverlayOptions);
                    }
                    else
                    {
                        if (mSelectedTileOverlay != null)
                        {
                            mSelectedTileOverlay.Remove();
                            mSelectedTileOverlay = null;
                        }

                        switch (formsMap.MapType)
                        {
                            case (MapType.Street):
                                NativeMap.MapType = GoogleMap.MapTypeNormal;
                                break;
                            case (MapType.Satellite):
                                NativeMap.MapType = GoogleMap.MapTypeSatellite;
                                break;
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Flags the Forms element as disposed, releases the cached descriptors and clears the
        /// native map, all before the base renderer is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(Element != null && formsMap != null)
            {
                formsMap.IsDisposed = true;
            }
            if (bitmaps != null)
            {
                foreach(KeyValuePair<string, BitmapDescriptor> kv in bitmaps)
                {
                    kv.Value.Dispose();
                }
                bitmaps.Clear();
            }
            if (NativeMap != null)
            {
                NativeMap.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The image is decoded from the cache folder under the file name given by CachedImage,
        /// then scaled to fit within 100 by 100 pixels, keeping its aspect ratio. When decoding
        /// fails, the default marker is returned.
        /// </summary>
        static BitmapDescriptor GetScaledMapBitmap(CachedImage img)
        {
            // Reads the file that CachedImage stored under the application data folder, in its
            // cache subfolder.
            Bitmap bmp = BitmapFactory.DecodeFile(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "cache", img.GetFilename));
            if (bmp != null)
            {
                var maxWidth = 100;
                var maxHeight = 100;
                int width = bmp.Width;
                int height = bmp.Height;
                // Because of the int casts, scaled sizes are truncated. For example, a 300x200
                // image has a ratio of 1.5 and becomes 100x66, not 100x67.
                float bitmapRatio = (float)width / height;
                float maxRatio = (float)maxWidth / maxHeight;
                int finalWidth = maxWidth;
                int finalHeight = maxHeight;
                // An image taller than the 100 by 100 box keeps the height 100 and gets the width
                // 100 times the aspect ratio; a wider one keeps the width 100 and gets the height 100
                // divided by the aspect ratio. For example, a 200x100 image becomes 100x50, and a
                // 100x200 image becomes 50x100.
                if (maxRatio > bitmapRatio)
                {
                    finalWidth = (int)(maxHeight * bitmapRatio);
                }
                else
                {
                    finalHeight = (int)(maxWidth / bitmapRatio);
                }
                // Filtering is turned on, so the image is smoothed when it is scaled down.
                var scaledBmp = Bitmap.CreateScaledBitmap(bmp, finalWidth, finalHeight, true);
                // Both bitmaps are recycled once the descriptor has been built from the scaled
                // copy, which is bmp itself when bmp already has the final size.
                BitmapDescriptor res = BitmapDescriptorFactory.FromBitmap(scaledBmp);
                bmp.Recycle();
                scaledBmp.Recycle();
                return res;
            }
            else
            {
                return BitmapDescriptorFactory.DefaultMarker();
            }
        }

        /// <summary>
        /// In marker mode, the tap moves the marker and the point is written back to markerData. On
        /// a static map, the tap is handed to formsMap.MapClick instead.
        /// </summary>
        private void Map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            if (formsMap.UseMapMarker)
            {
                setMarker(e.Point);
                formsMap.markerData = new mapViewDataPin { Latitude = e.Point.Latitude, Longitude = e.Point.Longitude };
            } else
            {
                if(formsMap.ShowAsStaticMap)
                {
                    formsMap.MapClick(this, e);
                }
            }
        }

        /// <summary>
        /// Each click on a marker toggles its info window between shown and hidden.
        /// </summary>
        private void Map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            if (e.Marker.IsInfoWindowShown)
            {
                // Hide InfoWindow
                e.Marker.HideInfoWindow();
            }
            else
            {
                // Show InfoWindow
                e.Marker.ShowInfoWindow();
            }
        }
        /// <summary>
        /// Finds the pin by the marker id recorded in OnClusterItemRendered. A click that matches
        /// no item, such as one on a cluster marker, does nothing.
        /// </summary>
        private void Map_InfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            if(markers == null)
            {
                return;
            }
            // A linear search over all pins; at most one item carries a given marker id, so First
            // picks that item.
            var res = markers.Where(x => x.Key.Id == e.Marker.Id);
            if (!res.Any())
            {
                return;
            }
            mapViewDataPin customPin = res.First().Value;

            if (customPin != null)
            {
                // Only the pin's ClickActionData is passed on, through the Forms element's
                // PinClick.
                formsMap.PinClick(this, customPin.ClickActionData);
            }
        }

        /// <summary>
        /// Reuses the single marker, so repeated calls move one marker instead of adding new ones.
        /// </summary>
        private void setMarker(LatLng pos)
        {
            if (mapMarker == null)
            {
                var marker = new MarkerOptions();
                marker.SetPosition(pos);
                mapMarker = NativeMap.AddMarker(marker);
            }
            else
            {
                mapMarker.Position = pos;
            }
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // An element of another type leaves formsMap null. When NewElement is null, the
                // previous reference is kept.
                formsMap = e.NewElement as MapViewRender;
            }
        }

        private void Map_CameraChange(object sender, GoogleMap.CameraChangeEventArgs e)
        {
            var max_zoom = 19.9f;
            // The zoom is truncated before the comparison, so only zoom 20 and above triggers the
            // cap. For example, 20.3 becomes 20, which is above 19.9, so the camera animates back
            // to 19.9. At 19.95 the truncated value is 19, and the zoom is stored unchanged.
            // Either way the stored value is at least 19, so clustering stops.
            if ((int)e.Position.Zoom > max_zoom)
            {
                MapViewRenderer.shouldCluster_zoom = max_zoom;
                NativeMap.AnimateCamera(CameraUpdateFactory.ZoomTo(max_zoom));
            }
            else
            { 
                MapViewRenderer.shouldCluster_zoom = e.Position.Zoom;
            }

        }
    }

    /// <summary>
    /// Serves tiles from bundled assets when they exist, and otherwise from the same URL template
    /// the renderer uses.
    /// </summary>
    public class CustomMapTileProvider : Java.Lang.Object, ITileProvider
    {
        static int TILE_WIDTH = 256;
        static int TILE_HEIGHT = 256;
        CustomUrlTileProvider urlProvider;

        Android.Content.Res.AssetManager mAssets;

        public CustomMapTileProvider(Android.Content.Res.AssetManager assets)
        {
            mAssets = assets;
            urlProvider = new CustomUrlTileProvider(TILE_WIDTH, TILE_HEIGHT, AppResourceTexts.basemapUrl);
        }

        public Tile GetTile(int x, int y, int zoom)
        {
            byte[] image = readTileImage(x, y, zoom);
            // readTileImage already tries the URL; a null result makes GetTile ask the URL
            // provider once more.
            return image == null ? urlProvider.GetTile(x, y, zoom) : new Tile(TILE_WIDTH, TILE_HEIGHT, image);
        }

        /// <summary>
        /// An asset that cannot be opened raises Java.IO.IOException, and the tile bytes are then
        /// fetched from the URL; any failure there yields null. Running out of memory also yields
        /// null, and the stream is closed in every case.
        /// </summary>
        byte[] readTileImage(int x, int y, int zoom)
        {
            System.IO.Stream iStream = null;
            try{
            iStream = mAssets.Open(getTileFilename(x, y, zoom));
            byte[] res;
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    iStream.CopyTo(memoryStream);
                    res = memoryStream.ToArray();
                }
                return res;
            }
            catch (Java.IO.IOException)
            {
                try
                {
                    // Data holds the raw image bytes of the tile fetched from the URL.
                    return urlProvider.GetTile(x, y, zoom).Data.ToArray();

                } catch(System.Exception)
                { 
                    return null;
                }
            } catch (Java.Lang.OutOfMemoryError)
            {
                return null;
            }
            finally
            {
                if (iStream != null)
                    try
                    {
                        iStream.Close();
                    }
                    catch (System.Exception) { }
            }
        }

        private string getTileFilename(int x, int y, int zoom)
        {
            // For example, zoom 12, x 2200 and y 1343 give "map/12/2200/1343.png".
            return "map/" + zoom + "/" + x + "/" + y + ".png";
        }
    }

    /// <summary>
    /// Builds a tile URL by filling in the {z}, {x} and {y} placeholders of a template.
    /// </summary>
    public class CustomUrlTileProvider : UrlTileProvider
    {
        private string baseUrl;

        public CustomUrlTileProvider(int width, int height, string url) : base(width, height)
        {
            baseUrl = url;
        }

        public override URL GetTileUrl(int x, int y, int zoom)
        {
            try
            {
                // For example, a template ending in "/{z}/{x}/{y}.png" with zoom 3, x 4 and y 2
                // ends in "/3/4/2.png". A template that yields a malformed URL makes this method
                // return null.
                return new Java.Net.URL(baseUrl.Replace("{z}", zoom.ToString()).Replace("{x}", x.ToString()).Replace("{y}", y.ToString()));
            }
            catch (MalformedURLException)
            {
                /* return null */
            }
            return null;
        }
    }
}
