/*
 * Restyles every Forms Editor on Android with black text, transparent backgrounds and a black
 * rounded border that the renderer draws itself. It also uses JNI to clear TextView's private
 * cursor drawable resource on the native control.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
[assembly: ExportRenderer(typeof(Editor), typeof(ZenteRo.Shared.EditorRenderer))]

namespace ZenteRo.Shared
{
	internal class EditorRenderer : Xamarin.Forms.Platform.Android.EditorRenderer
	{
		public EditorRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged(e);

				Control.SetTextColor(Android.Graphics.Color.Black);
			
				// Transparent drawables replace the default EditText background only on API 16 and
				// later.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
				{
					 this.Background = new ColorDrawable(Android.Graphics.Color.Transparent);
					
						Control.Background =  new ColorDrawable(Android.Graphics.Color.Transparent);
				}

			

				// Looks up TextView's int field (JNI signature "I") by name and sets it to 0 on
				// this control, so no cursor drawable resource is set.
				var _fieldHandle = JNIEnv.GetFieldID(JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");
				JNIEnv.SetField(Control.Handle, _fieldHandle, 0);
			
		}
		protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
		{

			// Runs before each child is drawn: it strokes a 2-pixel black rectangle with 5-pixel
			// corner radii over the view's full Width and Height, then lets the base class draw
			// the child on top.
			Paint p = new Paint();
			p.SetStyle(Paint.Style.Stroke);
			p.Color = Android.Graphics.Color.Black;
			p.StrokeWidth = 2f;
			canvas.DrawRoundRect(new RectF(0, 0, Width, Height), 5f, 5f, p);
			return base.DrawChild(canvas, child, drawingTime);
		}


	}
}
