/*
 * Draws a Forms image inside a circle: each DrawChild clips the child to a circle, fills that
 * circle with the element's FillColor, draws the image, then strokes a circle in BorderColor over
 * it. On Android versions before JellyBeanMr2 the view is switched to a software layer on first
 * attach, because canvas path clipping is not supported on hardware-accelerated canvases there.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using ImageRenderer = Xamarin.Forms.Platform.Android.ImageRenderer;

using ZenteRo.Shared;
[assembly: Xamarin.Forms.ExportRenderer(typeof(CircledImage), typeof(ZenteRo.Droid.CircledImageRenderer))]

namespace ZenteRo.Droid
{
    /// <summary>
    ///     Renders an image to a circle-shaped canvas.
    /// </summary>
    internal class CircledImageRenderer : ImageRenderer
    {
        public CircledImageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            base.OnElementChanged(e);
            // The layer type is set only on the first attach, when there is no previous element,
            // so a re-attach does not repeat the call.
            if (e.OldElement == null)
            {
                if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr2)
                    SetLayerType(LayerType.Software, null);
            }
        }

        protected override bool DrawChild(Canvas canvas, global::Android.Views.View child, long drawingTime)
        {

            try
            {
                // The radius comes from the shorter side and is reduced by half the stroke width,
                // so the border stays inside the view. For example, a 100 x 80 view gives 40,
                // minus 2 / 2 = 1, which is 39.
                var radius = System.Math.Min(Width, Height) / 2;
                var strokeWidth = 2;
                radius -= strokeWidth / 2;

                var fillPath = new Path();
                fillPath.AddCircle(Width / 2.0f, Height / 2.0f, radius, Path.Direction.Ccw);

                // Save and Restore limit the clip to the fill and the image. Without them, the
                // outer half of the border stroke, drawn later on the same circle, would also be
                // clipped away.
                canvas.Save();
                canvas.ClipPath(fillPath);
                canvas.DrawColor(((CircledImage)Element).FillColor.ToAndroid());

                var result = base.DrawChild(canvas, child, drawingTime);
                canvas.Restore();

                var strokePath = new Path();
                strokePath.AddCircle(Width / 2.0f, Height / 2.0f, radius, Path.Direction.Ccw);

                var paint = new Paint
                {
                    AntiAlias = true,
                    StrokeWidth = strokeWidth
                };

                paint.SetStyle(Paint.Style.Stroke);
                paint.Color = ((CircledImage)Element).BorderColor.ToAndroid();

                canvas.DrawPath(strokePath, paint);
                paint.Dispose();
                fillPath.Dispose();
                strokePath.Dispose();

                return result;
            }
            catch (Exception e)
            {
            }
            // If any step above throws, the child is drawn again by the base renderer without the
            // clip or the border.
            return base.DrawChild(canvas,child,drawingTime);
        }
    }
}
