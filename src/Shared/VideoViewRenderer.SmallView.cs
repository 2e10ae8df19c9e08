namespace ZenteRo.Shared
{
	public partial class VideoViewRenderer
	{
		/// <summary>
		/// Back from full screen: the copy in MainPage's layout is removed and the player keeps playing.
		/// </summary>
		void AddSmallView()
		{
			// Must be set before the view is removed so OnSurfaceTextureDestroyed keeps the player.
			layoutChanged = true;
			RemoveFullScreenView();
		}
	}
}
