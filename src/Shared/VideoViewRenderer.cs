/*
 * Plays a video file inside a Forms view on Android, using a TextureView, a MediaPlayer and a
 * MediaController that touch toggles. The player, the first element parent and the layoutChanged
 * and playerAlreadyLoaded flags are static. A renderer created when the element moves into or out
 * of full screen therefore takes over the running player. Control flows from OnElementChanged
 * (builds the view tree) to OnSurfaceTextureAvailable (creates or reuses the player), then
 * StartVideo and PrepareAsync, then OnPrepared (sizing and start). Landscape moves the element
 * into the root AbsoluteLayout of MainPage, and ReleasePlayer, surface destruction and Dispose
 * tear the state down.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Media;
using ZenteRo;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZenteRo.views;
using RelativeLayout = Android.Widget.RelativeLayout;
using AbsoluteLayout = Xamarin.Forms.AbsoluteLayout;
[assembly: ExportRenderer(typeof(ZenteRo.Shared.VideoViewRender), typeof(ZenteRo.Shared.VideoViewRenderer))]

namespace ZenteRo.Shared
{
	
	public partial class VideoViewRenderer : ViewRenderer<VideoViewRender, RelativeLayout>, MediaPlayer.IOnPreparedListener,
	 TextureView.ISurfaceTextureListener, MediaController.IMediaPlayerControl
	{
		/// <summary>
		/// Taken only from the first element seen and cleared on release; Dispose removes the
		/// full-screen view only while it is set.
		/// </summary>
		public static Element _videoElementParent;
		TextureView _videoview;
		VideoViewRender _videoElement;
		string _videoPath;
		/// <summary>
		/// Shared by all instances; null whenever no player is live.
		/// </summary>
		public static MediaPlayer _mediaPlayer;

		int _screenHeight, _screenWidth;

		MediaController _mediaController;
		RelativeLayout relLayout;
		Android.Views.Surface surface;

		/// <summary>
		/// True while the element is being moved for full screen; it tells
		/// OnSurfaceTextureDestroyed to keep the player.
		/// </summary>
		public static bool layoutChanged = false;
		/// <summary>
		/// Set once this instance has released a player; Dispose does its cleanup only when this is
		/// set.
		/// </summary>
		public bool disposePlayer = false;

		/// <summary>
		/// Keeps later renderers from subscribing to the element events again and from starting
		/// playback a second time.
		/// </summary>
		static bool playerAlreadyLoaded = false;
		public VideoViewRenderer(Context context) : base(context)
		{
		}

		/// <summary>
		/// These MediaController queries return 0 or false while no player exists.
		/// </summary>
		public int AudioSessionId => _mediaPlayer != null ? _mediaPlayer.AudioSessionId : 0;

		public int BufferPercentage => 0;

		public int CurrentPosition => _mediaPlayer != null ? _mediaPlayer.CurrentPosition : 0;

		public int Duration => _mediaPlayer != null ? _mediaPlayer.Duration : 0;

		public bool IsPlaying => _mediaPlayer != null ? _mediaPlayer.IsPlaying : false;

		protected override void OnElementChanged(ElementChangedEventArgs<VideoViewRender> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null)
				return;
			((Android.App.Activity)Context).Window.AddFlags(WindowManagerFlags.KeepScreenOn);
			_videoElement = e.NewElement;
			if (_videoElementParent == null)
				_videoElementParent = _videoElement.Parent;
			if (!playerAlreadyLoaded)
			{
				_videoElement.ScrollTo += _videoElement_ScrollTo;
				_videoElement.ReleasePlayer += ReleasePlayer;
			}
			_videoPath = _videoElement.FileSource;
			_videoview = new TextureView(Context);
			_videoview.SurfaceTextureListener = this;
			relLayout = new RelativeLayout(Context);
			relLayout.SetHorizontalGravity(GravityFlags.CenterHorizontal);
			relLayout.SetVerticalGravity(GravityFlags.Center);
			relLayout.AddView(_videoview);
			_mediaController = new MediaController(Context);

			// A touch-down toggles the controller; other touch actions are ignored.
			_videoview.Touch += (object sender, TouchEventArgs e1) =>
			{
				if (e1.Event.Action == MotionEventActions.Down)
				{
					if (!_mediaController.IsShown)
					{
						_mediaController.Show();
					}
					else
					{
						_mediaController.Hide();
					}
				}
			};

			// Player setup waits until the texture's surface becomes available.
			SetNativeControl(relLayout);
		}

		/// <summary>
		/// Raised by the element: stops and frees the player, clears the shared state and removes
		/// the full-screen copy. Orientation is reset even when no player exists.
		/// </summary>
		void ReleasePlayer(object sender, EventArgs e)
		{
			layoutChanged = false;
			playerAlreadyLoaded = false;
			if (_mediaPlayer != null)
			{
				_mediaPlayer.Stop();
				_mediaPlayer.Release();
				disposePlayer = true;
				_mediaPlayer = null;
				_videoElementParent = null;
				RemoveFullScreenView();
				relLayout = null;
			}
			App.SetScreenOrientation(false);
		}

		void _videoElement_ScrollTo(object sender, EventArgs e)
		{

			// A scroll request hides the controller if it is visible.
			if (_mediaController.IsShown)
			{
				_mediaController.Hide();
			}
		}

		public void OnSurfaceTextureAvailable(Android.Graphics.SurfaceTexture surfaceTexture, int width, int height)
		{
			// The full display size in pixels becomes the box SetVideoSize fits the video into.
			_screenHeight = Resources.DisplayMetrics.HeightPixels;
			_screenWidth = Resources.DisplayMetrics.WidthPixels;

			// With no player, a new one is bound to this surface and prepared through StartVideo.
			// With an existing player (for example after a full-screen move), it is bound to the
			// new surface and OnPrepared is called directly, because it is already prepared.
			if (_mediaPlayer == null)
			{
				disposePlayer = false;
				_mediaPlayer = new MediaPlayer();
				_mediaPlayer.SetOnPreparedListener(this);
				_mediaPlayer.Error += _mediaPlayer_Error;
				surface = new Android.Views.Surface(surfaceTexture);
				_mediaPlayer.SetSurface(surface);

				// The thread only posts StartVideo's work back to the main thread.
				new Java.Lang.Thread(new Java.Lang.Runnable(StartVideo)).Start();
			}
			else
			{
				surface = new Android.Views.Surface(surfaceTexture);
				_mediaPlayer.SetSurface(surface);
				OnPrepared(_mediaPlayer);
			}
		}

		void _mediaPlayer_Error(object sender, MediaPlayer.ErrorEventArgs e)
		{
		}

		public bool OnSurfaceTextureDestroyed(Android.Graphics.SurfaceTexture surface)
		{
			((Android.App.Activity)Context).Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
			// layoutChanged is true when the surface goes away because the view is moving to or
			// from full screen; the player is then kept alive. Otherwise the released player leaves
			// the shared field, so a later surface (back from the background) starts a new one.
			if (!layoutChanged && _mediaPlayer != null)
			{
				_mediaPlayer.Stop();
				_mediaPlayer.Release();
				disposePlayer = true;
				_mediaPlayer = null;
				playerAlreadyLoaded = false;
			}
			// Releases only the Surface wrapper built from the texture; returning false tells
			// TextureView not to release the SurfaceTexture itself.
			this.surface?.Release();
			// The flag covers a single surface destruction.
			layoutChanged = false;
			return false;

		}


		protected override void Dispose(bool disposing)
		{
			if (disposePlayer)
			{
				// Shared state is cleared and the full-screen copy removed only when this instance
				// released the player and a parent is still recorded.
				if (_videoElementParent != null)
				{
					layoutChanged = false;
					_mediaPlayer = null;
					_videoElementParent = null;
					RemoveFullScreenView();
				}
			}
			if (disposePlayer)
				App.SetScreenOrientation(false);
			base.Dispose(disposing);
		}

		public void OnSurfaceTextureSizeChanged(Android.Graphics.SurfaceTexture surfaceTexture, int width, int height)
		{
		}

		public void OnSurfaceTextureUpdated(Android.Graphics.SurfaceTexture surface)
		{
		}



		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
		}

		public AbsoluteLayout GetRootLayout(Element currentElem)
		{
			// Exact type match, so a MainPage subclass is not treated as the root; the recursion
			// climbs Parent until it finds MainPage or reaches the end of the chain and returns
			// null.
			if (currentElem.GetType() == typeof(MainPage))
			{
				return (AbsoluteLayout)((MainPage)currentElem).Content;
			}
			else
			{
				if (currentElem.Parent != null)
				{
					//valid parent exists so move up the chain
					return GetRootLayout(currentElem.Parent);
				}
				else
				{
					return null;
				}
			}
		}


		protected override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{

			// The controller is hidden before any relayout.
			_mediaController.Hide();

			base.OnConfigurationChanged(newConfig);
			// Landscape makes the element fill the root layout at the app container size; any
			// other orientation calls AddSmallView.
			if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
			{

				// full screen
				AddFullScreenView();
				_videoElement.WidthRequest = LayoutSettings.appContainerWidth;
				_videoElement.HeightRequest = LayoutSettings.appContainerHeight;


			}
			else
			{
				// small screen
				AddSmallView();
			}
		}

		void AddFullScreenView()
		{
			// Set before the move so that the surface destroyed by reparenting does not release
			// the player.
			layoutChanged = true;

			var rootPageLayout = GetRootLayout(_videoElement);
			if (rootPageLayout != null)
			{
				// Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All make the element
				// cover the whole root layout.
				AbsoluteLayout.SetLayoutBounds(_videoElement, new Rectangle(0, 0, 1, 1));
				AbsoluteLayout.SetLayoutFlags(_videoElement, AbsoluteLayoutFlags.All);
				bool _videoViewAdded = false;
				// If a VideoViewRender child is already present, the element is not added a second
				// time.
				foreach (var item in rootPageLayout.Children)
				{
					if (item.GetType() == typeof(VideoViewRender))
					{
						_videoViewAdded = true;
					}
				}
				if (!_videoViewAdded)
					rootPageLayout.Children.Add(_videoElement);
			}
		}

		void RemoveFullScreenView()
		{
			var rootPageLayout = GetRootLayout(_videoElement);
			if (rootPageLayout != null)
			{
				bool _videoViewAdded = false;
				int _count = 0;
				// _count stops at the index of the first VideoViewRender child, which is then
				// removed; without such a child nothing changes.
				foreach (var item in rootPageLayout.Children)
				{
					if (item.GetType() == typeof(VideoViewRender))
					{
						_videoViewAdded = true;
						break;
					}

					_count++;
				}
				if (_videoViewAdded)
				{
					rootPageLayout.Children.RemoveAt(_count);
				}

			}
		}




		void StartVideo()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					// Runs on the main thread, and PrepareAsync reports back through OnPrepared;
					// Java exceptions are logged and leave the player unprepared.
					_mediaPlayer.SetDataSource(Context, Android.Net.Uri.Parse(_videoPath));
					_mediaPlayer.PrepareAsync();
				}
				catch (Java.Lang.Exception e)
				{
					Console.WriteLine("Starting Video failed: {0}", e.Message);
				}
			});
		}

		public void OnPrepared(MediaPlayer mediaPlayer)
		{
			if (mediaPlayer != null)
			{
				// The work touches views, so it is posted to the main thread.
				Device.BeginInvokeOnMainThread(() =>
			   {
				   SetVideoSize(_screenWidth, _screenHeight);
				   _mediaController.SetMediaPlayer(this);
				   _mediaController.SetAnchorView(_videoview);
				   // A reused player is not restarted, so it keeps its play state across a
				   // full-screen move.
				   if (!playerAlreadyLoaded)
				   {
					   mediaPlayer.Start();
					   playerAlreadyLoaded = true;
				   }
				   // Called with true after each prepare, and with false on release or dispose.
				   App.SetScreenOrientation(true);

			   });

			}
		}

		void SetVideoSize(int currentViewWidth, int currentViewHeight)
		{
			// Fits the video into the given box while keeping its aspect ratio. A 1920×1080 video
			// (ratio 1.78) on a 1080×1920 screen (ratio 0.56) is limited by width and gets a
			// 1080×607 view.
			var videoRatio = (float)_mediaPlayer.VideoWidth / _mediaPlayer.VideoHeight;
			var viewRatio = (float)currentViewWidth / currentViewHeight;

			ViewGroup.LayoutParams p = _videoview.LayoutParameters;

			// Check if the Height or Width is limiting factor when resizing
			if (videoRatio > viewRatio)
			{
				p.Width = currentViewWidth;
				p.Height = (int)(currentViewWidth / videoRatio);
			}
			else
			{
				p.Height = currentViewHeight;
				p.Width = (int)(videoRatio * currentViewHeight);
			}
			_videoview.LayoutParameters = p;
			relLayout.LayoutParameters = p;

			// For resizing the Forms element to fit the Android Page
			var factor = (float)currentViewHeight / LayoutSettings.appContainerHeight;
			// Converts the pixel height to a Forms height using the ratio of screen pixels to
			// appContainerHeight.
			_videoElement.HeightRequest = (int)(p.Height / factor);
			_videoElement.BackgroundColor = Xamarin.Forms.Color.Black;
			relLayout.BringToFront();
			Invalidate();

		}

		/// <summary>
		/// Capabilities reported to the MediaController: pause and seeking in both directions are
		/// always offered.
		/// </summary>
		public bool CanPause()
		{
			return true;
		}

		public bool CanSeekBackward()
		{
			return true;
		}

		public bool CanSeekForward()
		{
			return true;
		}

		/// <summary>
		/// These calls go straight to the shared player and need it to be live.
		/// </summary>
		public void Pause()
		{
			_mediaPlayer.Pause();
		}

		public void SeekTo(int pos)
		{
			_mediaPlayer.SeekTo(pos);
		}

		public void Start()
		{
			_mediaPlayer.Start();
		}


	}
}
