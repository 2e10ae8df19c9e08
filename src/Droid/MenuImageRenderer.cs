/*
 * Renders a MenuImage as a circle: its child is clipped to a circle filled with FillColor, and a
 * thin circle in BorderColor is drawn on top. Before JellyBeanMr2 the view is set to a software
 * layer on first attach so that path clipping works.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using ZenteRo.views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Views.View;
[assembly: ExportRenderer(typeof(MenuImage), typeof(ZenteRo.Droid.MenuImageRenderer))]

namespace ZenteRo.Droid
{
   internal class MenuImageRenderer : ViewRenderer
    {
        public MenuImageRenderer(Context context) : base(context)
        {
        }

        protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
        {

            try
            {
                // The radius is reduced by half of a 10-pixel width, but the border paint below is
                // only 3 pixels wide. For a 120 x 120 view this gives 60 - 5 = 55, and the 3-pixel
                // stroke reaches out to 56.5, which leaves a margin of about 3.5 pixels.
                var radius = System.Math.Min(Width, Height) / 2;
                var strokeWidth = 10;
                radius -= strokeWidth / 2;

                var fillPath = new Path();
                fillPath.AddCircle(Width / 2.0f, Height / 2.0f, radius, Path.Direction.Ccw);

                // The clip is saved and restored around the fill and the child, so the border
                // stroke is drawn unclipped.
                canvas.Save();
                canvas.ClipPath(fillPath);
                canvas.DrawColor(((MenuImage)Element).FillColor.ToAndroid());

                var result = base.DrawChild(canvas, child, drawingTime);
                canvas.Restore();

                var strokePath = new Path();
                strokePath.AddCircle(Width / 2.0f, Height / 2.0f, radius, Path.Direction.Ccw);

                var paint = new Android.Graphics.Paint
                {
                    AntiAlias = true,
                    StrokeWidth = 3
                };

                paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
                paint.Color = ((MenuImage)Element).BorderColor.ToAndroid();

                canvas.DrawPath(strokePath, paint);
                paint.Dispose();
                fillPath.Dispose();
                strokePath.Dispose();

                return result;
            }
            catch (Exception e)
            {
            }
            // If any drawing step throws, the child is drawn again with no circle or border.
            return base.DrawChild(canvas, child, drawingTime);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            // This runs only when no element was attached before, so the layer type is set once.
            if (e.OldElement == null)
            {
                if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.JellyBeanMr2)
                    SetLayerType(LayerType.Software, null);
            }
        }

    }
}
