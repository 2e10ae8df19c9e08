/*
 * Gives an ExtendedFrame a rounded, bordered background. On each element change, the renderer
 * builds a GradientDrawable from the element's BackgroundColor, BorderWidth, OutlineColor and
 * BorderRadius, and sets it as the view Background before the base renderer runs. Later property
 * changes only reach the base handler, so the drawable is not rebuilt when those values change.
 */
using ZenteRo.Shared;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Android.Graphics.Drawables;
using Android.Views;
[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtendedFrame), typeof(ZenteRo.Droid.ExtendedFrameRenderer))]


namespace ZenteRo.Droid
{
    public class ExtendedFrameRenderer : VisualElementRenderer<ExtendedFrame>
    {
        private GradientDrawable _normal;

        public ExtendedFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ExtendedFrame> e)
        {
            var frame = e.NewElement;

            // A new drawable is created on every element change, and the field always holds the
            // current one.
            _normal = new GradientDrawable();
            _normal.SetColor(frame.BackgroundColor.ToAndroid());
            _normal.SetStroke(frame.BorderWidth, frame.OutlineColor.ToAndroid());
            _normal.SetCornerRadius((float)frame.BorderRadius);

            Background = _normal;

 

            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
