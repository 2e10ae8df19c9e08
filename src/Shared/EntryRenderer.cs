/*
 * Restyles every Forms Entry on Android the same way as the editor renderer: black text,
 * transparent backgrounds, a cleared cursor drawable resource and a black rounded border from
 * DrawChild. It adds a visible cursor, a light gray placeholder and a red highlight color. All
 * styling happens in OnElementChanged, and only while an element is attached.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: ExportRenderer(typeof(Entry), typeof(ZenteRo.Shared.EntryRenderer))]

namespace ZenteRo.Shared
{
	public class EntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
	{
		public EntryRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			if(Element != null)
			{
				Control.SetCursorVisible(true);

				Control.SetTextColor(Android.Graphics.Color.Black);
			
				// The background swap happens only from API 16 on; older devices keep their
				// default background.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
				{
					this.Background = new ColorDrawable(Android.Graphics.Color.Transparent);
					
					Control.Background = new ColorDrawable(Android.Graphics.Color.Transparent);
				}


				var _fieldHandle = JNIEnv.GetFieldID(JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");
				JNIEnv.SetField(Control.Handle, _fieldHandle, 0);

				// A null or empty Placeholder leaves the native hint unchanged.
				if (!string.IsNullOrEmpty(Element.Placeholder))
				{
					this.Control.Hint = Element.Placeholder;
					this.Control.SetHintTextColor(Android.Graphics.Color.LightGray);
				}

				// The highlight color is the one Android uses for selected text.
				this.Control.SetHighlightColor(Android.Graphics.Color.Red);
			}
		}

		protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
		{

			// Border paint with stroke width 2 and corner radii 5, covering the whole renderer.
			Paint p = new Paint();
			p.SetStyle(Paint.Style.Stroke);
			p.Color = Android.Graphics.Color.Black;
			p.StrokeWidth = 2f;
			canvas.DrawRoundRect(new RectF(0, 0, Width, Height), 5f, 5f, p);
			return base.DrawChild(canvas, child, drawingTime);
		}
	}
}
