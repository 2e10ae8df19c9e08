/*
 * Embeds a Wikitude ArchitectView world in a WikitudeRender element. It gives the world the
 * element's pins as JSON and feeds it the device location. Marker selections sent back from the
 * world's JavaScript become PinClick calls on the element. OnElementChanged builds and loads the
 * view only when the device reports feature bit 1, then starts location updates. If no location
 * provider is enabled, it offers to open the system location settings. Visibility changes resume
 * or pause both the view and location updates. Dispose unregisters the listeners and destroys the
 * view.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Wikitude.Architect;
using zentero.data;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using App = ZenteRo.App;
using View = Android.Views.View;
using ZenteRo.Shared;
using System.Diagnostics;
using System.Text;
using Java.Interop;
using Org.Json;
[assembly: ExportRenderer(typeof(WikitudeRender), typeof(WikitudeRenderer))]

namespace ZenteRo.Shared
{
    class WikitudeRenderer : ViewRenderer, ILocationListener, IArchitectJavaScriptInterfaceListener
    {
        const string WIKITUDE_SDK_KEY = "YOUR_WIKITUDE_LICENSE_KEY";
        const string WIKITUDE_WORLD = "wikitude/index.html";

        ArchitectView architectView;
        LocationManager locMgr;


        public WikitudeRenderer(Context context) : base(context)
        {


        }

        /// <summary>
        /// Handles JSON from the world. Only messages whose name is "markerselected" are used, and
        /// their id string is taken as an index into the element's pins. For example, id "2"
        /// selects pins[2] if there are at least 3 pins. An id that does not parse leaves the index
        /// at 0, so the first pin is used. A missing key throws JSONException, which is ignored.
        /// </summary>
        public void OnJSONObjectReceived(JSONObject jsonObject)
        {
            try
            {
                var sCallback = jsonObject.GetString("name");
                if (sCallback == "markerselected")
                {
                    int nIdx = 0;

                    Int32.TryParse(jsonObject.GetString("id"), out nIdx);

                    List<mapViewDataPin> lPins = ((WikitudeRender)Element).pins;

                    if (lPins != null && lPins.Count >= (nIdx + 1) && lPins[nIdx].ClickActionData != null)
                    {
                        var mvp = lPins[nIdx];
                        if (mvp != null)
                        {
                            ((WikitudeRender)Element).PinClick(this, mvp.ClickActionData);
                        }
                    }
                }
            }
            catch (JSONException e)
            {
            }
        }

        public void OnLocationChanged(Location location)
        {
            // Null locations are ignored. InitLocationProvider passes a possibly null last known
            // fix through this method.
            if (architectView != null && location != null)
            {
                architectView.SetLocation(location.Latitude, location.Longitude,
                    (float)location.Accuracy
                    );
            }
          
        }

        public void OnProviderDisabled(string provider)
        {

        }

        public void OnProviderEnabled(string provider)
        {
            // When a provider is switched on, updates are set up again, so for example updates
            // move to GPS once it is enabled.
            InitLocationProvider();
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Location updates are removed and the JavaScript listener unregistered before the
                // view is paused and destroyed. If any step throws, the exception chain is written
                // to debug output and base.Dispose is skipped.
                if (locMgr != null)
                {
                    locMgr.RemoveUpdates(this);
                }
                if (architectView != null)
                {
                    architectView.RemoveArchitectJavaScriptInterfaceListener(this);
                    architectView.OnPause();
                    architectView.OnDestroy();
                }
                base.Dispose(disposing);

            }catch(Exception e)
            {
                while (e != null)
                {
                    Debug.WriteLine(e.Message);
                    e = e.InnerException;
                }
            }
        }

        protected override void OnVisibilityChanged(global::Android.Views.View view, ViewStates visibility)
        {
            base.OnVisibilityChanged(view, visibility);

            if (visibility == ViewStates.Visible)
            {
                if (architectView != null)
                {
                    // When the view becomes visible, the world resumes and location updates are
                    // set up again. When it is hidden, both are stopped.
                    architectView.OnResume();
                }

                InitLocationProvider();
            }

            if (visibility == ViewStates.Invisible || visibility == ViewStates.Gone)
            {
                try
                {
                    if (locMgr != null)
                    {
                        locMgr.RemoveUpdates(this);
                    }
                    if (architectView != null)
                    {
                        architectView.OnPause();
                    }

                }
                catch (Exception e)
                {

                }
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<global::Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var startupConfiguration = new ArchitectStartupConfiguration();
                startupConfiguration.setLicenseKey(WIKITUDE_SDK_KEY);

                // The view is built only when bit 1 is set in the device's supported features.
                // Otherwise the element gets no native control.
                int nFeature = 1;
                int supportedFeatures = ArchitectView.getSupportedFeaturesForDevice(global::Android.App.Application.Context);
                if ((supportedFeatures & nFeature) == nFeature)
                {

                    try
                    {
                        architectView = new ArchitectView(Context);
                        architectView.AddArchitectJavaScriptInterfaceListener(this);
                        SetNativeControl(architectView);
                        // OnCreate must come before OnPostCreate and Load, following the
                        // ArchitectView lifecycle; the JavaScript call needs the loaded world.
                        architectView.OnCreate(startupConfiguration);

                        
                        architectView.OnPostCreate();
                        architectView.Load(WIKITUDE_WORLD);
                        // JsonPins is placed directly into the script text, so it must be a valid
                        // JavaScript expression, such as an array literal.
                        architectView.CallJavascript("assignPins(" + ((WikitudeRender)Element).JsonPins + ");");
                        architectView.OnResume();

                        // The check is skipped when locMgr already exists, for example after an
                        // earlier visibility change. Otherwise a false result, meaning neither GPS
                        // nor network is enabled, shows a dialog, and Ok opens the location source
                        // settings.
                        if (locMgr == null && !InitLocationProvider())
                        {
                            App.GetMessageBoxDialog(AppResourceTexts.dlgTitleGps, AppResourceTexts.dlgErrEnableGps, App.MessageBoxButtons.OkCancel
                           , (object obj, App.MessageBoxResult mbr) => {
                               if (mbr.ButtonClicked == App.MessageBoxButtons.Ok)
                               {
                                   Intent gpssettings = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                                   Context.StartActivity(gpssettings);
                               }
                           });
                        }
                    }
                    catch (Exception ex)
                    {
                        while (ex != null)
                        {
                            System.Diagnostics.Debug.WriteLine("SPURPIKE: " + ex.Message);
                            ex = ex.InnerException;
                        }

                    }
                }


            }
        }

        /// <summary>
        /// Sets up location updates and returns true when GPS or network location is enabled. Old
        /// updates are removed first so this listener is not registered twice. If GPS is on, GPS
        /// updates are used; if only network is on, network updates are used. If both are off, GPS
        /// updates are still requested and false is returned. Updates come at most every 2000 ms
        /// and every 1 m. Any exception returns false.
        /// </summary>
        private bool InitLocationProvider()
        {
            bool isgps = false;
            bool isnetwork = false;


            try
            {
                if (locMgr == null)
                {
                    locMgr = Context.GetSystemService(Android.Content.Context.LocationService) as Android.Locations.LocationManager;
                }
                if (locMgr != null)
                {
                    locMgr.RemoveUpdates(this);
                    isgps = locMgr.IsProviderEnabled(LocationManager.GpsProvider);
                    isnetwork = locMgr.IsProviderEnabled(LocationManager.NetworkProvider);
                    if (isgps || !isnetwork)
                    {
                        locMgr.RequestLocationUpdates(LocationManager.GpsProvider, 2000, 1, this);
                        // Only in the GPS branch is the view given an immediate position: the last
                        // GPS fix, or the last network fix if there is no GPS fix.
                        if (isgps)
                        {
                            Location location = locMgr.GetLastKnownLocation(LocationManager.GpsProvider);
                            if (location == null)
                                location = locMgr.GetLastKnownLocation(LocationManager.NetworkProvider);

                            OnLocationChanged(location);
                        }
                    }
                    else if (isnetwork)
                    {
                        locMgr.RequestLocationUpdates(LocationManager.NetworkProvider, 2000, 1, this);
                    }
                }


            }
            catch (Exception)
            {
                return false;
            }
            return (isgps || isnetwork);
        }
    }
}
