/*
 * Scans for Bluetooth LE advertisements that carry the 0xFEAA service and keeps a static
 * dictionary of Beacon objects keyed by device MAC address. StartScanning picks the API by Android
 * version: Lollipop and newer use BluetoothLeScanner with a service filter and
 * BluetoothScanCallback, and older versions use StartLeScan with LeScanCallBack, which parses the
 * raw scan record. Both callbacks write into the same dictionary. UID frames create or update a
 * beacon, and TLM frames only set the battery of a beacon that is already listed. A scan failure
 * raises Init with -1, and MScanCallback_Init then turns the adapter off and on and restarts the
 * scan, up to three times.
 */
using System;
using Android.Content;
using zentero.data;
using System.Collections.Generic;
using Android.Util;
using Java.Util;
using System.Text;
using Android.Runtime;
using Android.Bluetooth;
using Android.OS;
using Android.Bluetooth.LE;
using Java.Interop;
using Android.App;
using ZenteRo.Shared;

namespace ZenteRo.Shared
{
    [Android.App.ServiceAttribute]
    public class BeaconScanner
    {
        /// <summary>
        /// Set to true only by the first scan result through Init. It is false after construction,
        /// after a failure and after StopScanning.
        /// </summary>
        public bool isRunning;
        private Context context;

        public BeaconScanner(Context context)
        {
            this.context = context;
            isRunning = false;
        }

        private static ParcelUuid UID_SERVICE = ParcelUuid.FromString("0000feaa-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Static, so it is shared by all scanner instances and both callback classes. Every start
        /// and stop clears it.
        /// </summary>
        private static Dictionary<string, Beacon> BeaconList = new Dictionary<string, Beacon>();

        /// <summary>
        /// A non-empty list is returned as the live shared dictionary, so the caller sees later
        /// updates. An empty list returns a new, separate dictionary.
        /// </summary>
        public Dictionary<string, Beacon> GetBeaconList()
        {
            // if BeaconList is not null and contains anything 
            if (BeaconList != null && BeaconList.Count > 0)
            {
                return BeaconList;
            }

            // else return a new dictionary 
            return new Dictionary<string, Beacon>();
        }

        /// <summary>
        /// Counts restarts after a failure. Once it reaches 3, later failures only mark the scanner
        /// as not running.
        /// </summary>
        public int retry;

        private void MScanCallback_Init(object sender, int status)
        {
            try
            {
                // Status 1 from the first result marks the scanner as running, and status -1 from
                // OnScanFailed marks it as stopped.
                this.isRunning = status != -1;
                if (status == -1 && retry < 3)
                {
                    retry++;
                    BluetoothManager btManager = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
                    if (status == -1)
                    {
                        if (btManager.Adapter.IsEnabled)
                        {
                            btManager.Adapter.Disable();
                        }
                        // Re-enables the adapter after the disable above, so the scan restarts
                        // with Bluetooth on.
                        btManager.Adapter.Enable();
                        // StopScanning also clears the beacon list, so the restarted scan begins
                        // with no beacons.
                        StopScanning();
                        StartScanning();
                    }
                }
            }
            catch (System.Exception e)
            {

            }
        }

        /// <summary>
        /// Keeps the adapter and whichever callback the active scan uses, so StopScanning can stop
        /// that scan with the matching API.
        /// </summary>
        public class ScannerCallback
        {
            public LeScanCallBack leCallback;
            public BluetoothScanCallback scanCallback;
            public BluetoothAdapter Adapter;
        }

        private ScannerCallback scanCallback = new ScannerCallback();

        public void StartScanning()
        {
            // A running scan is stopped first, so a callback is not registered twice.
            if (isRunning)
            {
                StopScanning();
            }
            BeaconList.Clear();
            BluetoothManager btManager = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
            scanCallback.Adapter = btManager.Adapter;
            // Android 5 und neuer
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                // mit scan filter 
                scanCallback.scanCallback = new BluetoothScanCallback();

                // The filter passes only advertisements that carry the 0xFEAA service, so
                // BluetoothScanCallback never sees other devices.
                ScanFilter filter1 = new ScanFilter.Builder().SetServiceUuid(UID_SERVICE).Build();

                ScanFilter filter2 = new ScanFilter.Builder().SetServiceUuid(UID_SERVICE).Build();

                List<ScanFilter> scanFilters = new List<ScanFilter>();
                scanFilters.Add(filter1);
                scanFilters.Add(filter2);

                ScanSettings scanSettings = new ScanSettings.Builder().SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency).Build();


                // A new callback starts with FirstResponse set, so its first result raises Init
                // with status 1.
                scanCallback.scanCallback.FirstResponse = true;
                scanCallback.scanCallback.Init += MScanCallback_Init;
                // The LE scanner can be null, for example while Bluetooth is off. In that case no
                // scan starts and isRunning stays false.
                if (scanCallback.Adapter.BluetoothLeScanner != null)
                {
                    scanCallback.Adapter.BluetoothLeScanner.StartScan(scanFilters, scanSettings, scanCallback.scanCallback);
                }
            }
            else
            {
                // bis Android 5
                LeScanCallBack lecallback = new LeScanCallBack();

                scanCallback.leCallback = lecallback;
                scanCallback.Adapter = btManager.Adapter;
                btManager.Adapter.StartLeScan(lecallback);
            }
        }

        public void StopScanning()
        {
            if (scanCallback != null && scanCallback.Adapter != null)
            {

                try
                {
                    // The newer callback is checked first. The legacy callback is stopped only
                    // when no newer callback was ever set.
                    if (scanCallback.scanCallback != null)
                    {
                        if (scanCallback.Adapter.BluetoothLeScanner != null)
                        {
                            scanCallback.Adapter.BluetoothLeScanner.StopScan(scanCallback.scanCallback);
                            scanCallback.Adapter.BluetoothLeScanner.FlushPendingScanResults(scanCallback.scanCallback);
                        }
                    }
                    else if (scanCallback.leCallback != null)
                    {
                        scanCallback.Adapter.StopLeScan(scanCallback.leCallback);
                    }
                }
                catch (Exception e)
                {

                }
            }
            // The list is cleared and the flag reset even when there is no adapter or stopping
            // threw an exception.
            BeaconList.Clear();
            this.isRunning = false;
        }

		public class LeScanCallBack : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
		{
			/// <summary>
			/// Parses the raw advertisement byte by byte. Every position holding 0xAA followed by
			/// 0xFE (the 16-bit service value, low byte first) is treated as the start of a frame:
			/// the frame type is at i+2, the TX power at i+3, the short ID at i+14 to i+19, and TLM
			/// data from i+4. The check Length - i &gt; 19 makes sure byte i+19 exists. For a match
			/// at i = 5, the record needs at least 25 bytes.
			/// </summary>
			public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
			{
				try
				{
					if (scanRecord == null)
						return;

					string mac = device.Address;
					Beacon updatedbeacon = null;

					for (int i = 0; i < scanRecord.Length; i++)
					{
						// service uuid
						if (scanRecord.Length - i > 19 && scanRecord[i] == 0xAA && scanRecord[i + 1] == 0xFE)
						{
							// frame type
							if (scanRecord[i + 2] == TYPE_UID)
							{
								// The TX power is a signed byte, e.g. 0xEE gives -18 dBm and
								// 0x05 gives 5 dBm.
								int powerLevel = (sbyte)scanRecord[i + 3];
								// service data
								byte[] shortId = Arrays.CopyOfRange(scanRecord, i + 14, i + 20);
								// The 6 ID bytes become 12 lowercase hex characters, two per byte.
								StringBuilder sb = new StringBuilder(shortId.Length * 2);
								foreach (byte b in shortId)
								{
									sb.AppendFormat("{0:x2}", b);

								}
								// empfangene Werte in Beaconliste speichern
								// nach TP Besteht der Service aus 16Byte wovon die letzten 6byte shortId sind welche der Mac des Beaconsz entspricht
								if(!BeaconList.ContainsKey(mac))
								{
									updatedbeacon = new Beacon(mac, rssi, powerLevel, sb.ToString());
									BeaconList.Add(mac, updatedbeacon);
								} else
								{
									if (BeaconList.TryGetValue(mac, out updatedbeacon))
									{
										updatedbeacon.Update(rssi, powerLevel);
									}
								}
								
							}
							else if (scanRecord[i + 2] == TYPE_TLM)
							{
								// A TLM frame from a device with no earlier UID frame is dropped.
								if (BeaconList.ContainsKey(mac))
								{
									if (BeaconList.TryGetValue(mac, out updatedbeacon))
									{
										updatedbeacon.SetBattery(scanRecord, false, i + 4);
									}
								}


							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		private const byte TYPE_UID = 0x00; // dezimal 0
        private const byte TYPE_URL = 0x10; // dezimal 16
        private const byte TYPE_TLM = 0x20; // dezimal 32

        
        public class BluetoothScanCallback : Android.Bluetooth.LE.ScanCallback
        {
            /// <summary>
            /// Public and set again by StartScanning before each scan.
            /// </summary>
            public bool FirstResponse = true;

            public delegate void InitDelegate(object sender, int status);
            public event InitDelegate Init;

            protected void OnInit(object sender, int status)
            {
                if (Init != null)
                {
                    Init(sender, status);
                }
            }

            public override void OnScanFailed(Android.Bluetooth.LE.ScanFailure errorCode)
            {
                base.OnScanFailed(errorCode);
                // -1 is the value MScanCallback_Init treats as a failure.
                OnInit(this, -1);   //ZenteRo magic value for scanfailure
            }

            public override void OnScanResult(Android.Bluetooth.LE.ScanCallbackType callbackType, ScanResult result)
            {
                base.OnScanResult(callbackType, result);
    
                if (FirstResponse)
                {
                    OnInit(this, 0x01); //ZenteRo magic value for scansuccess first callback
                }
                // The flag is cleared before the check below, so the first result is processed as
                // well as the ones after it.
                FirstResponse = false;
    
    
                if (!FirstResponse)
                {
                    processResult(result);
                }
            }


            private void processResult(ScanResult result)
            {
                // GetServiceData returns the service data for 0xFEAA with the frame type in byte
                // 0, or null if the advertisement has none.
                byte[] serviceData = result.ScanRecord.GetServiceData(BeaconScanner.UID_SERVICE);


                if (serviceData == null)
                {
                    return;
                }

                string mac = result.Device.Address;
                int rssi = result.Rssi;



                byte frameType = serviceData[0];

                Beacon updatedbeacon = null;
                switch (frameType)
                {
                    case TYPE_UID:
                        string beaconId = Beacon.GetInstanceId(serviceData);
                        // Byte 1 is the signed TX power, as in the legacy callback.
                        int powerLevel = (sbyte)serviceData[1];
                        // frame Type UID
                        if (!BeaconList.ContainsKey(mac))
                        {
                            updatedbeacon = new Beacon(mac, rssi, powerLevel, beaconId);
                           
                            BeaconList.Add(mac, updatedbeacon);

                        }
                        else
                        {
                            if (BeaconList.TryGetValue(mac, out updatedbeacon))
                            {
                                updatedbeacon.Update(rssi, powerLevel);
                            }
                            
                        }
                        break;

                    // TLM frames only add battery data to a beacon already created by a UID frame.
                    // The battery data starts at byte 2 of the service data.
                    case TYPE_TLM:
                        if (BeaconList.ContainsKey(mac))
                        {
                            if (BeaconList.TryGetValue(mac, out updatedbeacon))
                            {
                                updatedbeacon.SetBattery(serviceData, true, 0x02);
                               
                            }
                        }
                        break;

                }
            }
        }
    }
}
