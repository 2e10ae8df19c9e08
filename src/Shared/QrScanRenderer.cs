/*
 * Hosts a ZXing camera scan surface inside a QrScanRender element. When an element is attached,
 * the renderer creates the surface with the element's formats, or QR only if it gives none, and
 * starts scanning. The first result stops scanning and is passed to the element's ScanResultHandle
 * on the main thread. Scanning restarts when the view becomes visible again and stops when it is
 * hidden or disposed. isScanning tracks whether a scan was started and not yet stopped, so
 * becoming visible does not start a second scan.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Mobile;
[assembly: ExportRenderer(typeof(ZenteRo.Shared.QrScanRender), typeof(ZenteRo.Shared.QrScanRenderer))]

namespace ZenteRo.Shared
{
    internal class QrScanRenderer : ViewRenderer
    {
        private MobileBarcodeScanningOptions scanOptions;
        private ZXingSurfaceView scanView;
        private bool isScanning;

        public QrScanRenderer(Context context): base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                scanOptions = new MobileBarcodeScanningOptions();
                // A null Formats list falls back to QR codes only. A non-null list is used as
                // given.
                if (((QrScanRender)Element).Formats != null)
                {
                    scanOptions.PossibleFormats = ((QrScanRender)Element).Formats;
                } else
                {
                    scanOptions.PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>()
                    {
                        ZXing.BarcodeFormat.QR_CODE
                    };
                }
                scanOptions.UseNativeScanning = false;

                scanView = new ZXingSurfaceView(Context as Activity ,scanOptions);
                SetNativeControl(scanView);

                // The flag is set before scanning starts, so a visibility change during start-up
                // does not start a second scan.
                isScanning = true;

                scanView.StartScanning((ZXing.Result result) =>
                {
                    ScanResultHandler(result);
                }, scanOptions);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (scanView != null)
            {
                isScanning = false;
                scanView.StopScanning();
            }
            base.Dispose(disposing);
        }


        protected void ScanResultHandler(ZXing.Result res)
        {
            // Scanning stops after one result, and it resumes only when the view becomes Visible
            // again.
            isScanning = false;

            scanView.StopScanning();

            // The result is passed to the element on the main thread, so the element's handler can
            // update Forms views.
            Device.BeginInvokeOnMainThread(() =>
            {
                
                ((QrScanRender)Element).ScanResultHandle(res);

            });
        }

        protected override void OnVisibilityChanged(Android.Views.View view, ViewStates visibility)
        {
            base.OnVisibilityChanged(view, visibility);

            if (visibility == ViewStates.Visible)
            {
                if (scanView != null)
                {
                    // The scan restarts only if the surface exists and is not already scanning,
                    // for example when the view is shown again after a result stopped it.
                    if (!isScanning)
                    {
                        isScanning = true;
                        scanView.StartScanning((ZXing.Result result) =>
                        {
                            ScanResultHandler(result);
                        }, scanOptions);
                    }
                }
            }

            // Both Invisible and Gone stop the camera scan.
            if (visibility == ViewStates.Invisible || visibility == ViewStates.Gone)
            {
                if (scanView != null)
                {
                    isScanning = false;
                    scanView.StopScanning();
                }
            }
        }
    }
}
