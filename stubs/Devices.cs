// Stand-in for the device SDKs: Android's Bluetooth adapter and LE scanner (Android.Bluetooth, .LE),
// its location manager (Android.Locations), ZXing.Net.Mobile's camera view (ZXing.Mobile, decoding
// with the real ZXing.Net) and the Wikitude AR view (Wikitude.Architect). The host injects
// advertisements, fixes, camera frames and the AR world's messages.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Org.Json;
using ZXing;

namespace Android.Bluetooth
{
    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public BluetoothDevice(string address) { Address = address; }
        public string Address { get; }
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public interface ILeScanCallback { void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord); }

        readonly BluetoothLeScanner scanner = new BluetoothLeScanner();
        readonly List<ILeScanCallback> leScans = new List<ILeScanCallback>();

        public bool IsEnabled { get; private set; } = true;
        /// <summary>Null while Bluetooth is off.</summary>
        public BluetoothLeScanner BluetoothLeScanner => IsEnabled ? scanner : null;
        /// <summary>
        /// Unlike Android, where enabling is asynchronous and the adapter passes through a
        /// turning-on state, this stub turns Bluetooth on at once and always returns true.
        /// </summary>
        public bool Enable() => IsEnabled = true;

        /// <summary>Turning Bluetooth off ends every scan.</summary>
        public bool Disable()
        {
            IsEnabled = false;
            leScans.Clear();
            scanner.Scans.Clear();
            return true;
        }

        public bool StartLeScan(ILeScanCallback callback) { leScans.Add(callback); return true; }
        public void StopLeScan(ILeScanCallback callback) => leScans.Remove(callback);

        /// <summary>host: an advertisement (its raw record) received from a device.</summary>
        public void Advertise(string address, int rssi, byte[] scanRecord)
        {
            if (!IsEnabled) return;
            var device = new BluetoothDevice(address);
            foreach (var callback in leScans.ToList()) callback.OnLeScan(device, rssi, scanRecord);
            var record = ScanRecord.Parse(scanRecord);
            foreach (var (callback, filters) in scanner.Scans.ToList())
                if (filters.Count == 0 || filters.Any(f => record.ServiceUuids.Contains(f.ServiceUuid)))
                    callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(device, rssi, record));
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode { LowLatency = 2 }
    public enum ScanCallbackType { AllMatches = 1 }
    public enum ScanFailure { InternalError = 3 }

    public class ScanFilter : Java.Lang.Object
    {
        public ParcelUuid ServiceUuid { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly ScanFilter filter = new ScanFilter();
            public Builder SetServiceUuid(ParcelUuid serviceUuid) { filter.ServiceUuid = serviceUuid; return this; }
            public ScanFilter Build() => filter;
        }
    }

    public class ScanSettings : Java.Lang.Object
    {
        public ScanMode ScanMode { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly ScanSettings settings = new ScanSettings();
            public Builder SetScanMode(ScanMode scanMode) { settings.ScanMode = scanMode; return this; }
            public ScanSettings Build() => settings;
        }
    }

    /// <summary>The advertisement's service UUIDs and service data, parsed as Android does.</summary>
    public class ScanRecord : Java.Lang.Object
    {
        readonly Dictionary<ParcelUuid, byte[]> serviceData = new Dictionary<ParcelUuid, byte[]>();
        public readonly List<ParcelUuid> ServiceUuids = new List<ParcelUuid>();
        public byte[] GetServiceData(ParcelUuid serviceDataUuid) => serviceData.TryGetValue(serviceDataUuid, out var data) ? data : null;

        static ParcelUuid Uuid16(byte[] b, int at) => ParcelUuid.FromString($"0000{b[at + 1]:x2}{b[at]:x2}-0000-1000-8000-00805f9b34fb");

        internal static ScanRecord Parse(byte[] bytes)
        {
            var record = new ScanRecord();
            // Unlike Android's ScanRecord, only 16-bit service UUID lists (types 0x02, 0x03) and
            // 16-bit service data (0x16) are read here; 32- and 128-bit UUIDs and the other fields
            // are skipped.
            for (int at = 0; at + 1 < bytes.Length && bytes[at] > 0 && at + bytes[at] < bytes.Length; at += bytes[at] + 1)
            {
                int length = bytes[at], type = bytes[at + 1];
                if (type == 0x02 || type == 0x03)
                    for (int u = at + 2; u + 1 <= at + length; u += 2) record.ServiceUuids.Add(Uuid16(bytes, u));
                else if (type == 0x16 && length >= 3)
                    record.serviceData[Uuid16(bytes, at + 2)] = bytes[(at + 4)..(at + length + 1)];
            }
            return record;
        }
    }

    public class ScanResult : Java.Lang.Object
    {
        public ScanResult(BluetoothDevice device, int rssi, ScanRecord scanRecord) { Device = device; Rssi = rssi; ScanRecord = scanRecord; }
        public BluetoothDevice Device { get; }
        public int Rssi { get; }
        public ScanRecord ScanRecord { get; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanFailed(ScanFailure errorCode) { }
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
    }

    public class BluetoothLeScanner : Java.Lang.Object
    {
        /// <summary>The running scans with their filters.</summary>
        public readonly Dictionary<ScanCallback, IList<ScanFilter>> Scans = new Dictionary<ScanCallback, IList<ScanFilter>>();
        /// <summary>
        /// Unlike Android, this stub ignores the settings and silently replaces the filters when
        /// the callback is already scanning, where Android reports an already-started failure. Null
        /// filters throw later in Advertise, where Android scans unfiltered, and a filter without a
        /// service UUID matches nothing here, where Android matches every advertisement.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback) => Scans[callback] = filters;
        public void StopScan(ScanCallback callback) => Scans.Remove(callback);
        public void FlushPendingScanResults(ScanCallback callback) { }

        /// <summary>host: the running scans fail, and end.</summary>
        public void Fail(ScanFailure errorCode)
        {
            foreach (var callback in Scans.Keys.ToList())
            {
                Scans.Remove(callback);
                callback.OnScanFailed(errorCode);
            }
        }
    }
}

namespace Android.Locations
{
    public enum Availability { Available = 2 }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network";
        /// <summary>host: the providers switched on, and the last fix of each.</summary>
        public readonly HashSet<string> EnabledProviders = new HashSet<string>();
        public readonly Dictionary<string, Location> LastKnown = new Dictionary<string, Location>();
        public readonly List<(string Provider, ILocationListener Listener)> Requests = new List<(string, ILocationListener)>();

        public bool IsProviderEnabled(string provider) => EnabledProviders.Contains(provider);
        /// <summary>
        /// Unlike Android, which returns null while the provider is disabled, this stub returns the
        /// last fix whether or not the provider is enabled.
        /// </summary>
        public Location GetLastKnownLocation(string provider) => LastKnown.TryGetValue(provider, out var location) ? location : null;
        /// <summary>
        /// Unlike Android, minTime and minDistance are ignored, and registering the same listener
        /// again adds a second request, so it is told of each fix twice, where Android replaces the
        /// old request.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener) => Requests.Add((provider, listener));
        public void RemoveUpdates(ILocationListener listener) => Requests.RemoveAll(r => r.Listener == listener);

        /// <summary>host: the provider switched on; the listeners registered for it are told.</summary>
        public void Enable(string provider)
        {
            EnabledProviders.Add(provider);
            foreach (var request in Requests.Where(r => r.Provider == provider).ToList()) request.Listener.OnProviderEnabled(provider);
        }

        /// <summary>host: a new fix of its provider.</summary>
        public void Deliver(Location location)
        {
            LastKnown[location.Provider] = location;
            // Fixes reach listeners even when their provider is not enabled.
            foreach (var request in Requests.Where(r => r.Provider == location.Provider).ToList()) request.Listener.OnLocationChanged(location);
        }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public bool UseNativeScanning { get; set; }
    }

    /// <summary>Decodes the camera frames handed to it while scanning.</summary>
    public class ZXingSurfaceView : Android.Views.View
    {
        Action<Result> callback;
        MobileBarcodeScanningOptions options;

        public ZXingSurfaceView(Android.App.Activity activity, MobileBarcodeScanningOptions options) : base(activity) { this.options = options; }
        public bool IsScanning => callback != null;

        public void StartScanning(Action<Result> scanResultCallback, MobileBarcodeScanningOptions options = null)
        {
            callback = scanResultCallback;
            this.options = options ?? this.options;
        }

        public void StopScanning() => callback = null;

        /// <summary>host: a camera preview frame (its luminance plane).</summary>
        public void OnPreviewFrame(byte[] luminance, int width, int height)
        {
            var scanned = callback;
            if (scanned == null) return;
            var reader = new BarcodeReaderGeneric();
            reader.Options.PossibleFormats = options.PossibleFormats;
            var result = reader.Decode(new PlanarYUVLuminanceSource(luminance, width, height, 0, 0, width, height, false));
            if (result != null) scanned(result);
        }
    }
}

namespace Wikitude.Architect
{
    public interface IArchitectJavaScriptInterfaceListener { void OnJSONObjectReceived(JSONObject jsonObject); }

    public class ArchitectStartupConfiguration
    {
        public string LicenseKey { get; private set; }
        public void setLicenseKey(string licenseKey) => LicenseKey = licenseKey;
    }

    /// <summary>Keeps its lifecycle, the JavaScript called, the world loaded and the location set.</summary>
    public class ArchitectView : Android.Views.View
    {
        /// <summary>host: the AR features this device supports.</summary>
        public static int SupportedFeatures = 1;
        public static int getSupportedFeaturesForDevice(Context context) => SupportedFeatures;

        readonly List<IArchitectJavaScriptInterfaceListener> listeners = new List<IArchitectJavaScriptInterfaceListener>();
        public readonly List<string> Lifecycle = new List<string>(), JavaScript = new List<string>();
        public ArchitectStartupConfiguration Configuration { get; private set; }
        public string World { get; private set; }
        public (double Latitude, double Longitude, float Accuracy)? Location { get; private set; }

        public ArchitectView(Context context) : base(context) { }
        public void AddArchitectJavaScriptInterfaceListener(IArchitectJavaScriptInterfaceListener listener) => listeners.Add(listener);
        public void RemoveArchitectJavaScriptInterfaceListener(IArchitectJavaScriptInterfaceListener listener) => listeners.Remove(listener);
        public void OnCreate(ArchitectStartupConfiguration config) { Configuration = config; Lifecycle.Add("create"); }
        public void OnPostCreate() => Lifecycle.Add("postcreate");
        public void OnResume() => Lifecycle.Add("resume");
        public void OnPause() => Lifecycle.Add("pause");
        public void OnDestroy() => Lifecycle.Add("destroy");
        /// <summary>Runs in the loaded world; before a world is loaded the call is lost.</summary>
        public void CallJavascript(string js) { if (World != null) JavaScript.Add(js); }
        public void SetLocation(double lat, double lon, float accuracy) => Location = (lat, lon, accuracy);

        /// <summary>Loads the world from the app's assets; a missing one throws.</summary>
        public void Load(string architectWorldUrl)
        {
            Context.Assets.Open(architectWorldUrl).Dispose();
            World = architectWorldUrl;
        }

        /// <summary>host: the world sends a JSON object (AR.platform.sendJSONObject).</summary>
        public void SendJSONObject(string json)
        {
            foreach (var listener in listeners.ToList()) listener.OnJSONObjectReceived(new JSONObject(json));
        }
    }
}
