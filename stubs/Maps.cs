// Stand-in for Xamarin.Forms.Maps (the Map element and its Android MapRenderer), Google Maps for
// Android (Android.Gms.Maps, .Model) and the maps utility library's clustering
// (Com.Google.Maps.Android.Clustering, .View; Android.Gms.Maps.Utils). The map keeps its markers,
// overlays, polylines, type, camera and UI settings; the host raises taps and camera moves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Com.Google.Maps.Android.Clustering;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ControlRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) : base(context) { }
        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) Control.GetMapAsync(this);
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            OnMapReady(map);
        }

        /// <summary>The element's map type is applied once the map is ready and when it changes.</summary>
        protected virtual void OnMapReady(GoogleMap map) => SetMapType();

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Map.MapTypeProperty.PropertyName && NativeMap != null) SetMapType();
        }

        /// <summary>
        /// Only the map type is carried from the element to the native map in this stub. The
        /// Xamarin.Forms renderer also keeps pins, the visible region and other map settings in
        /// step.
        /// </summary>
        void SetMapType() => NativeMap.MapType = Element.MapType switch
        {
            MapType.Satellite => GoogleMap.MapTypeSatellite,
            MapType.Hybrid => GoogleMap.MapTypeHybrid,
            _ => GoogleMap.MapTypeNormal
        };
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback { void OnMapReady(GoogleMap googleMap); }

    public class MapView : Android.Views.View
    {
        public MapView(Context context) : base(context) { }
        /// <summary>host: the map this view shows.</summary>
        public GoogleMap Map { get; } = new GoogleMap();
        /// <summary>The map is handed over through the main queue.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => Android.OS.Looper.Post(() => callback.OnMapReady(Map));
    }

    public class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; }
        public bool ZoomGesturesEnabled { get; set; } = true;
        public bool TiltGesturesEnabled { get; set; } = true;
        public bool ScrollGesturesEnabled { get; set; } = true;
        public bool RotateGesturesEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool MapToolbarEnabled { get; set; } = true;
        public bool CompassEnabled { get; set; } = true;
    }

    public class CameraUpdate { internal float Zoom; }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate ZoomTo(float zoom) => new CameraUpdate { Zoom = zoom };
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNone = 0, MapTypeNormal = 1, MapTypeSatellite = 2, MapTypeHybrid = 4;
        public interface IOnCameraIdleListener { void OnCameraIdle(); }

        public class MapClickEventArgs : EventArgs { public MapClickEventArgs(LatLng point) { Point = point; } public LatLng Point { get; } }
        public class MarkerClickEventArgs : EventArgs { public MarkerClickEventArgs(Marker marker) { Marker = marker; } public Marker Marker { get; } }
        public class InfoWindowClickEventArgs : EventArgs { public InfoWindowClickEventArgs(Marker marker) { Marker = marker; } public Marker Marker { get; } }
        public class CameraChangeEventArgs : EventArgs { public CameraChangeEventArgs(CameraPosition position) { Position = position; } public CameraPosition Position { get; } }

        IOnCameraIdleListener cameraIdle;
        public readonly List<Marker> Markers = new List<Marker>();
        public readonly List<TileOverlay> TileOverlays = new List<TileOverlay>();
        public readonly List<Polyline> Polylines = new List<Polyline>();
        public int MapType { get; set; } = MapTypeNormal;
        public UiSettings UiSettings { get; } = new UiSettings();
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 10);

        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler<CameraChangeEventArgs> CameraChange;

        public void SetOnCameraIdleListener(IOnCameraIdleListener listener) => cameraIdle = listener;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            Markers.Add(marker);
            return marker;
        }

        public TileOverlay AddTileOverlay(TileOverlayOptions options)
        {
            var overlay = new TileOverlay(this, options.TileProvider);
            TileOverlays.Add(overlay);
            return overlay;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var line = new Polyline(this) { Points = options.Points.ToList() };
            Polylines.Add(line);
            return line;
        }

        public void Clear()
        {
            Markers.Clear();
            TileOverlays.Clear();
            Polylines.Clear();
        }

        /// <summary>
        /// No animation happens here: the camera jumps, and the change and idle callbacks run
        /// before AnimateCamera returns. Google Maps animates the move and reports it later.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);

        /// <summary>The camera moves, reports the change, then comes to rest.</summary>
        public void MoveCamera(CameraUpdate update)
        {
            // Only the zoom is taken from the update and the target stays where it was, so no
            // camera move here can pan the map.
            CameraPosition = new CameraPosition(CameraPosition.Target, update.Zoom);
            CameraChange?.Invoke(this, new CameraChangeEventArgs(CameraPosition));
            cameraIdle?.OnCameraIdle();
        }

        /// <summary>host: a tap on the map, on a marker, on a marker's info window.</summary>
        public void Click(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));
        public void ClickMarker(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));
        public void ClickInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed record LatLng(double Latitude, double Longitude);

    public sealed record CameraPosition(LatLng Target, float Zoom);

    public class BitmapDescriptor : Java.Lang.Object
    {
        public int Width, Height;
        public float Hue = float.NaN;
    }

    public static class BitmapDescriptorFactory
    {
        public const float HueRed = 0, HueGreen = 120;
        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor { Hue = HueRed };
        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor { Hue = hue };
        /// <summary>As Google Maps: a recycled bitmap cannot be handed over.</summary>
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image)
            => image.IsRecycled ? throw new Java.Lang.IllegalStateException("Can't parcel a recycled bitmap") : new BitmapDescriptor { Width = image.Width, Height = image.Height };
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        static int count;
        readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Id = "m" + count++;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon ?? BitmapDescriptorFactory.DefaultMarker();
        }

        public string Id { get; }
        public LatLng Position { get; set; }
        public string Title { get; }
        public string Snippet { get; }
        public BitmapDescriptor Icon { get; private set; }
        public bool IsInfoWindowShown { get; private set; }
        public void ShowInfoWindow() => IsInfoWindowShown = true;
        public void HideInfoWindow() => IsInfoWindowShown = false;
        public void SetIcon(BitmapDescriptor icon) => Icon = icon;
        public void Remove() => map.Markers.Remove(this);
    }

    public class PolylineOptions : Java.Lang.Object
    {
        public readonly List<LatLng> Points = new List<LatLng>();
        public PolylineOptions Add(params LatLng[] points) { Points.AddRange(points); return this; }
    }

    public class Polyline : Java.Lang.Object
    {
        readonly GoogleMap map;
        internal Polyline(GoogleMap map) { this.map = map; }
        public void Remove() => map.Polylines.Remove(this);
        public List<LatLng> Points { get; internal set; }
        public int Color { get; set; }
        public float Width { get; set; }
        public float ZIndex { get; set; }
    }

    public interface ITileProvider { Tile GetTile(int x, int y, int zoom); }

    public class Tile : Java.Lang.Object
    {
        public Tile(int width, int height, byte[] data) { Width = width; Height = height; Data = data; }
        public int Width { get; }
        public int Height { get; }
        public byte[] Data { get; }
    }

    public class TileOverlayOptions : Java.Lang.Object
    {
        public ITileProvider TileProvider { get; private set; }
        public TileOverlayOptions InvokeTileProvider(ITileProvider provider) { TileProvider = provider; return this; }
    }

    public class TileOverlay : Java.Lang.Object
    {
        readonly GoogleMap map;
        internal TileOverlay(GoogleMap map, ITileProvider provider) { this.map = map; TileProvider = provider; }
        public ITileProvider TileProvider { get; }
        public void Remove() => map.TileOverlays.Remove(this);
    }

    /// <summary>Fetches the tile's URL (file or http); no tile when there is no URL or the fetch fails.</summary>
    public abstract class UrlTileProvider : Java.Lang.Object, ITileProvider
    {
        readonly int width, height;
        protected UrlTileProvider(int width, int height) { this.width = width; this.height = height; }
        public abstract Java.Net.URL GetTileUrl(int x, int y, int zoom);

        public Tile GetTile(int x, int y, int zoom)
        {
            var url = GetTileUrl(x, y, zoom);
            if (url == null) return null;
            try
            {
                return new Tile(width, height, new WebClient().DownloadData(url.ToString()));
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}

namespace Android.Gms.Maps.Utils
{
    /// <summary>Web Mercator: a position as a point on a square world of the given width.</summary>
    public class SphericalMercatorProjection
    {
        readonly double worldWidth;
        public SphericalMercatorProjection(double worldWidth) { this.worldWidth = worldWidth; }

        public (double X, double Y) ToPoint(LatLng latLng)
        {
            var siny = Math.Sin(latLng.Latitude * Math.PI / 180);
            return ((latLng.Longitude / 360 + 0.5) * worldWidth, (0.5 - Math.Log((1 + siny) / (1 - siny)) / (4 * Math.PI)) * worldWidth);
        }
    }
}

namespace Com.Google.Maps.Android.Clustering
{
    public interface IClusterItem
    {
        LatLng Position { get; }
        string Snippet { get; }
        string Title { get; }
    }

    public interface ICluster
    {
        LatLng Position { get; }
        IList<IClusterItem> Items { get; }
        int Size { get; }
    }

    public class MarkerCollection
    {
        internal readonly List<Marker> markers = new List<Marker>();
        /// <summary>A copy, so markers can be removed while going through it.</summary>
        public ICollection<Marker> Markers => markers.ToList();
    }

    /// <summary>Groups the items on a 100 px grid of the world at the camera's zoom, then renders.</summary>
    public class ClusterManager : Java.Lang.Object, GoogleMap.IOnCameraIdleListener
    {
        sealed record StaticCluster(LatLng Position, IList<IClusterItem> Items) : ICluster { public int Size => Items.Count; }

        readonly GoogleMap map;
        readonly List<IClusterItem> items = new List<IClusterItem>();

        public ClusterManager(Context context, GoogleMap map) { this.map = map; }
        public View.DefaultClusterRenderer Renderer { get; set; }
        public MarkerCollection MarkerCollection { get; } = new MarkerCollection();
        public void AddItems(IEnumerable<IClusterItem> newItems) => items.AddRange(newItems);
        public void ClearItems() => items.Clear();
        public void OnCameraIdle() => Cluster();

        public void Cluster()
        {
            // Clustering runs synchronously on the calling thread here and renders before Cluster
            // returns. The utility library computes clusters on a background task with a
            // distance-based algorithm and renders them afterwards.
            var projection = new global::Android.Gms.Maps.Utils.SphericalMercatorProjection(256 * Math.Pow(2, (int)map.CameraPosition.Zoom));
            var clusters = items.GroupBy(item =>
            {
                var point = projection.ToPoint(item.Position);
                return ((long)(point.X / 100), (long)(point.Y / 100));
            }).Select(cell => (ICluster)new StaticCluster(cell.First().Position, cell.ToList()));
            Renderer?.Render(clusters.ToList(), MarkerCollection);
        }
    }
}

namespace Com.Google.Maps.Android.Clustering.View
{
    public class DefaultClusterRenderer : Java.Lang.Object
    {
        readonly GoogleMap map;
        readonly List<Marker> clusterMarkers = new List<Marker>();

        public DefaultClusterRenderer(Context context, GoogleMap map, ClusterManager clusterManager) { this.map = map; }

        protected virtual void OnBeforeClusterItemRendered(Java.Lang.Object item, MarkerOptions markerOptions) { }
        protected virtual void OnClusterItemRendered(Java.Lang.Object clusterItem, Marker marker) { }
        protected virtual void OnClusterRendered(ICluster cluster, Marker marker) { }
        /// <summary>Four items or more make a cluster marker.</summary>
        protected virtual bool ShouldRenderAsCluster(ICluster cluster) => cluster.Size >= 4;

        internal void Render(IList<ICluster> clusters, MarkerCollection itemMarkers)
        {
            // Every marker is removed and created anew on each render, so Marker objects and their
            // ids from an earlier render are gone. The library's renderer keeps markers that stay
            // in place and animates the others.
            foreach (var old in clusterMarkers.Concat(itemMarkers.markers)) old.Remove();
            clusterMarkers.Clear();
            itemMarkers.markers.Clear();
            foreach (var cluster in clusters)
            {
                if (ShouldRenderAsCluster(cluster))
                {
                    // The item count is put in the cluster marker's title here and the default
                    // icon is used. The library instead draws the count on a generated cluster
                    // icon and gives the marker no title.
                    var marker = map.AddMarker(new MarkerOptions().SetPosition(cluster.Position).SetTitle(cluster.Size.ToString()));
                    clusterMarkers.Add(marker);
                    OnClusterRendered(cluster, marker);
                    continue;
                }
                foreach (var item in cluster.Items)
                {
                    var options = new MarkerOptions().SetPosition(item.Position);
                    OnBeforeClusterItemRendered((Java.Lang.Object)item, options);
                    var marker = map.AddMarker(options);
                    itemMarkers.markers.Add(marker);
                    OnClusterItemRendered((Java.Lang.Object)item, marker);
                }
            }
        }
    }
}
