/*
 * Android renderer for TextLabel that applies a custom typeface chosen from the element's
 * CustomFont, plus an optional text size and line limit. Typefaces are loaded from app assets into
 * a static list shared by all instances, so each font file is read once per process. The font is
 * applied when an element attaches and again whenever CustomFont changes. Size and line settings
 * are applied only on attach.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: ExportRenderer(typeof(ZenteRo.Shared.TextLabel), typeof(ZenteRo.Shared.TextLabelRenderer))]

namespace ZenteRo.Shared
{
	internal class TextLabelRenderer : LabelRenderer
	{
		public TextLabelRenderer(Context context) : base(context) { }

		/// <summary>
		/// Static name-to-typeface cache; entries are added and never removed.
		/// </summary>
		private static List<KeyValuePair<string, Typeface>> fonts = new List<KeyValuePair<string, Typeface>>();

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);

			// Matching on the property name string means other property changes do not reload the
			// font.
			if (e.PropertyName == "CustomFont")
			{
                SetCustomFont();
			}
        }

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null)
			{
                SetCustomFont();

                // A size of zero or less keeps the default text size.
                if (((TextLabel)this.Element).CustomFontSize > 0)
                {
                    Control.TextSize = (float)((TextLabel)this.Element).CustomFontSize;
                }

				// Values of 0 or 1 keep the native default; Lines = 3, for example, turns off
				// single-line mode and caps the label at three lines.
				if (((TextLabel)this.Element).Lines > 1)
				{
					Control.SetSingleLine(false);
					Control.SetMaxLines (((TextLabel)this.Element).Lines);
				}
			}
		}
      

        private void SetCustomFont()
		{  string fontName = null;
		   // Maps each supported style to an asset file name; the two Campton styles share one
		   // file, and any unlisted style leaves fontName null.
		   switch (((TextLabel)this.Element).CustomFont)
		    {
		        case TextLabel.FontStyle.FontAwesomeBrand:
		            fontName = "Font Awesome 5 Brands-Regular-400.otf";
		            break;

		        case TextLabel.FontStyle.FontAwesomeLightAccent:
		            fontName = "Font Awesome 5 Pro-Light-300.otf";
		            break;

		        case TextLabel.FontStyle.FontAwesomeSolid:
		            fontName = "Font Awesome 5 Pro-Solid-900.otf";
		            break;

		        case TextLabel.FontStyle.FontAwesomeRegularAccent:
		            fontName = "Font Awesome 5 Pro-Regular-400.otf";
		            break;

		        case TextLabel.FontStyle.Campton:
		        case TextLabel.FontStyle.CamptonHeadline:
		            fontName = "Rene Bieder - Campton Light.otf";
		            break;

		        case TextLabel.FontStyle.OpenSans:
		            fontName = "OpenSans-Regular-webfont.ttf";
		            break;

		        case TextLabel.FontStyle.OpenSansItalic:
		            fontName = "OpenSans-Italic-webfont.ttf";
		            break;

		        case TextLabel.FontStyle.OpenSansBold:
		            fontName = "OpenSans-Bold-webfont.ttf";
		            break;
		    }

            // With no file name, the control keeps its current typeface.
            if (!string.IsNullOrEmpty(fontName))
            {
                // Linear lookup by file name; on a miss the typeface is created from assets and
                // cached before it is applied.
                var font = fonts.Where(f => f.Key == fontName).Select(f => f.Value).FirstOrDefault();

                if (font == null)
                {
                    font = Typeface.CreateFromAsset(Context.Assets, fontName);
                    fonts.Add(new KeyValuePair<string, Typeface>(fontName, font));
                }

                Control.Typeface = font;
            }
        }
	}
}
