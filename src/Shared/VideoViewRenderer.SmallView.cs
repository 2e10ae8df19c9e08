using Xamarin.Forms;

namespace ZenteRo.Shared
{
	public partial class VideoViewRenderer
	{
		/// <summary>
		/// Back from full screen: the element moves from MainPage's layout back into the layout it came
		/// from, and the player keeps playing.
		/// </summary>
		void AddSmallView()
		{
			// Must be set before the view is moved so OnSurfaceTextureDestroyed keeps the player.
			layoutChanged = true;
			(_videoElementParent as Layout<View>)?.Children.Add(_videoElement);
		}
	}
}
