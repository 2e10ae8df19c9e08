/*
 * Android renderer for FilterButton that pushes the element's Padding onto the native button each
 * time the element changes. Each side is truncated to an int, so a Padding of 7.9 becomes 7
 * pixels.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: ExportRenderer(typeof(ZenteRo.Shared.TerminFilter.FilterButton), typeof(ZenteRo.Shared.FilterButtonRenderer))]

namespace ZenteRo.Shared
{
	public class FilterButtonRenderer : ButtonRenderer
	{
		public FilterButtonRenderer (Context context):base(context)
		{

		}

		protected override void OnElementChanged (ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged (e);
			// The export attribute registers this renderer only for FilterButton, so the cast
			// matches the element it receives.
			TerminFilter.FilterButton filterButton = (TerminFilter.FilterButton)Element;
			Control.SetPadding ((int)filterButton.Padding.Left,(int) filterButton.Padding.Top,(int) filterButton.Padding.Right, (int)filterButton.Padding.Bottom);
		}

	}
}
