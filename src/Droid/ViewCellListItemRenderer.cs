using Android.Graphics;
using Xamarin.Forms.Platform.Android;

namespace ZenteRo.Droid
{
    /// <summary>
    /// Adds nothing to the default cell rendering.
    /// </summary>
    public class ViewCellListItemRenderer : Xamarin.Forms.Platform.Android.ViewCellRenderer
    {
       
        public ViewCellListItemRenderer()
        {
        }
      
    }
}
