using System;
using System.Collections.Generic;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using ZXing;

namespace ZenteRo.Shared
{
    /// <summary>A pin of the map or the AR view; also a point of a route.</summary>
    public class mapViewDataPin
    {
        public enum PinType { NormalPin, TransformerPin }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string PinTitle { get; set; }
        /// <summary>URL of the pin's icon; none gives the default marker.</summary>
        public string PinIcon { get; set; }
        public PinType TypeOfPin { get; set; }
        /// <summary>What a click on the pin opens; handed to PinClick.</summary>
        public string ClickActionData { get; set; }
    }

    /// <summary>Shows the PDF at Uri.</summary>
    public class PdfWebViewRender : WebView
    {
        public string Uri { get; set; }
    }

    /// <summary>Scans codes of the given Formats (none: QR codes) with the camera.</summary>
    public class QrScanRender : View
    {
        public List<BarcodeFormat> Formats { get; set; }
        public event EventHandler<Result> Scanned;

        public void ScanResultHandle(Result result) => Scanned?.Invoke(this, result);
    }

    /// <summary>Plays the video at FileSource.</summary>
    public class VideoViewRender : View
    {
        public string FileSource { get; set; }
        public event EventHandler ScrollTo;
        public event EventHandler ReleasePlayer;

        /// <summary>The page scrolled: the player's controls hide.</summary>
        public void SendScrollTo() => ScrollTo?.Invoke(this, EventArgs.Empty);

        /// <summary>The player stops and is released.</summary>
        public void SendReleasePlayer() => ReleasePlayer?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Shows the pins in the camera picture (AR).</summary>
    public class WikitudeRender : View
    {
        public List<mapViewDataPin> pins { get; set; }
        public event EventHandler<string> PinClicked;

        /// <summary>The pins as JSON, for the AR world's assignPins.</summary>
        public string JsonPins => JsonSerializer.Serialize(pins ?? new List<mapViewDataPin>());

        public void PinClick(object sender, string clickActionData) => PinClicked?.Invoke(sender, clickActionData);
    }

    /// <summary>The map with pins, routes and a placement marker.</summary>
    public class MapViewRender : Map
    {
        public static readonly BindableProperty ShowBaseMapProperty = BindableProperty.Create(nameof(ShowBaseMap), typeof(bool), typeof(MapViewRender), false);
        public static readonly BindableProperty pinDataProperty = BindableProperty.Create(nameof(pinData), typeof(List<mapViewDataPin>), typeof(MapViewRender));
        public static readonly BindableProperty routesDataProperty = BindableProperty.Create(nameof(routesData), typeof(List<List<mapViewDataPin>>), typeof(MapViewRender));
        public static readonly BindableProperty markerDataProperty = BindableProperty.Create(nameof(markerData), typeof(mapViewDataPin), typeof(MapViewRender));

        public bool ZoomControlsEnabled { get; set; }
        /// <summary>No gestures, no buttons; taps go to MapClick.</summary>
        public bool ShowAsStaticMap { get; set; }
        /// <summary>A tap places the marker (markerData) instead of pins showing their info.</summary>
        public bool UseMapMarker { get; set; }
        /// <summary>Set when the platform map is gone.</summary>
        public bool IsDisposed { get; set; }
        public bool ShowBaseMap { get => (bool)GetValue(ShowBaseMapProperty); set => SetValue(ShowBaseMapProperty, value); }
        public List<mapViewDataPin> pinData { get => (List<mapViewDataPin>)GetValue(pinDataProperty); set => SetValue(pinDataProperty, value); }
        public List<List<mapViewDataPin>> routesData { get => (List<List<mapViewDataPin>>)GetValue(routesDataProperty); set => SetValue(routesDataProperty, value); }
        public mapViewDataPin markerData { get => (mapViewDataPin)GetValue(markerDataProperty); set => SetValue(markerDataProperty, value); }

        public event EventHandler<EventArgs> MapClicked;
        public event EventHandler<string> PinClicked;

        public void MapClick(object sender, EventArgs e) => MapClicked?.Invoke(sender, e);
        public void PinClick(object sender, string clickActionData) => PinClicked?.Invoke(sender, clickActionData);
    }
}
