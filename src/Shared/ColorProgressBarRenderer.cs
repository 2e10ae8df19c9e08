/*
 * Android renderer for ColorProgressBar that tints the native progress bar with the element's
 * BarColor. The tint is applied once when a new element and its native control are both in place,
 * and again whenever BarColor changes.
 */
using Android.Graphics;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;
[assembly: ExportRenderer(typeof(ZenteRo.Shared.ColorProgressBar), typeof(ZenteRo.Shared.ColorProgressBarRenderer))]

namespace ZenteRo.Shared
{
	internal class ColorProgressBarRenderer: ProgressBarRenderer
	{
		public ColorProgressBarRenderer(Context context) : base(context) { }
		protected override void OnElementChanged (ElementChangedEventArgs<Xamarin.Forms.ProgressBar> e)
		{
			base.OnElementChanged (e);

			if (e.NewElement != null) {
				if (Control != null) {
					UpdateBarColor ();
				}

			}
		}
		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
			if (e.PropertyName == ColorProgressBar.BarColorProperty.PropertyName) {
				UpdateBarColor ();
			}
		}

		/// <summary>
		/// Filtering both the indeterminate and the progress drawable keeps the color in either
		/// mode; SrcIn keeps each drawable's shape and alpha but replaces its color.
		/// </summary>
		private void UpdateBarColor ()
		{
			var element = this.Element as ColorProgressBar;
			Control.IndeterminateDrawable.SetColorFilter (element.BarColor.ToAndroid(), PorterDuff.Mode.SrcIn);
			Control.ProgressDrawable.SetColorFilter (element.BarColor.ToAndroid(), PorterDuff.Mode.SrcIn);
		}
		
	}
}
