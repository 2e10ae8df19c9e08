/*
 * Registers this renderer for every ViewCell in the app. It adds nothing to the stock
 * ViewCellRenderer, so cells render as they do by default.
 */
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ViewCell), typeof(ZenteRo.Droid.ViewCellListItemRenderer))]

namespace ZenteRo.Droid
{
    public class ViewCellListItemRenderer : Xamarin.Forms.Platform.Android.ViewCellRenderer
    {
       
        public ViewCellListItemRenderer()
        {
        }
      
    }
}
