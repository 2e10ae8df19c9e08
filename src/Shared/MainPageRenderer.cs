/*
 * Sends the main page's touches to an Android GestureDetector and turns detected flings into calls
 * to MainPage.GestureMovement. The fling points are converted from pixels by dividing by
 * LayoutSettings.appDisplayDensity. Events reach the detector from both DispatchTouchEvent and
 * OnTouchEvent. The bool from GestureMovement passes back through the listener and decides whether
 * the base touch handling still runs.
 */
using Xamarin.Forms.Platform.Android;
using ZenteRo.views;
using Android.Util;
using Java.Lang;
using Java.Interop;
using Android.Runtime;
using Android.Views;
using ZenteRo.Shared;
using static Android.Views.GestureDetector;
[assembly: Xamarin.Forms.ExportRenderer(typeof(MainPage), typeof(MainPageRenderer))]

namespace ZenteRo.Shared
{
	public class MainPageRenderer :Xamarin.Forms.Platform.Android.PageRenderer
	{

        private readonly GridGestureListener _listener;
        private readonly GestureDetector _detector;

        public MainPageRenderer(Android.Content.Context context) : base(context)
        {
            _listener = new GridGestureListener();
            _detector = new GestureDetector(context, _listener);
            _listener.OnGridFling += _listener_OnGridFling;
        }

        private bool _listener_OnGridFling(Xamarin.Forms.Point firstTouch, Xamarin.Forms.Point currentTouch, float velocityX, float velocityY)
        {
            // Both points are divided by the display density. For example, with a density of 2.0,
            // a touch at (300, 500) pixels becomes (150, 250).
            return ((MainPage)Element).GestureMovement(new Xamarin.Forms.Point(firstTouch.X / LayoutSettings.appDisplayDensity, firstTouch.Y / LayoutSettings.appDisplayDensity),
                new Xamarin.Forms.Point(currentTouch.X / LayoutSettings.appDisplayDensity, currentTouch.Y / LayoutSettings.appDisplayDensity), velocityX, velocityY);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            bool result = false;
            if (_detector != null)
            {
                result = _detector.OnTouchEvent(e);
            }

            // The || short-circuits, so the base handler runs only when the detector did not
            // consume the event.
            return result || base.OnTouchEvent(e);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            bool result = false;
            if (_detector != null)
            {
                result = _detector.OnTouchEvent(e);
            }

            // When the detector consumes the event here, the base dispatch is skipped, so child
            // views do not receive that touch.
            return result || base.DispatchTouchEvent(e);
        }

        protected class GridGestureListener : SimpleOnGestureListener
        {
            public delegate bool GridFlingEvent(Xamarin.Forms.Point firstTouch, Xamarin.Forms.Point currentTouch, float velocityX, float velocityY);

            public event GridFlingEvent OnGridFling;

            /// <summary>
            /// e1 is the gesture's down event and e2 the current event. With no subscriber, the
            /// base behavior (returning false) is used.
            /// </summary>
            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                if (OnGridFling != null)
                {
                    return OnGridFling(new Xamarin.Forms.Point(e1.GetX(), e1.GetY()),
                       new Xamarin.Forms.Point(e2.GetX(), e2.GetY()), velocityX, velocityY);
                }


                return base.OnFling(e1, e2, velocityX, velocityY);
            }
        }
    }
}
