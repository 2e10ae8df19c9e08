// Stand-in for Android's views and drawing (Android.Graphics, Android.Views, Android.Widget,
// Android.Webkit): a view tree with layout, attach, draw, touch, visibility and configuration calls;
// a Canvas that records what is drawn so a run can read it; widgets that keep what is set on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;
        public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public static Color Black => new Color(0, 0, 0);
        public static Color Red => new Color(255, 0, 0);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
        public static implicit operator int(Color color) => color.ToArgb();
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class PorterDuff { public enum Mode { SrcIn = 5 } }

    public class RectF
    {
        public float Left, Top, Right, Bottom;
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public class Path : Java.Lang.Object
    {
        public enum Direction { Cw, Ccw }
        public string Shape { get; private set; } = "";
        public void AddCircle(float x, float y, float radius, Direction dir) => Shape += $"circle({x},{y},{radius})";
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke }
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        public Color Color { get; set; }
        public Style CurrentStyle { get; private set; }
        public void SetStyle(Style style) => CurrentStyle = style;
        public override string ToString() => $"{CurrentStyle} {StrokeWidth} {Color}{(AntiAlias ? " aa" : "")}";
    }

    /// <summary>Records every drawing call as a line of text.</summary>
    public class Canvas
    {
        public readonly List<string> Ops = new List<string>();
        /// <summary>
        /// Returns the number of recorded calls, not the save count that Android's Save returns for
        /// RestoreToCount.
        /// </summary>
        public int Save() { Ops.Add("save"); return Ops.Count; }
        public void Restore() => Ops.Add("restore");
        /// <summary>
        /// Always returns true; Android returns whether the clip that is left is non-empty.
        /// </summary>
        public bool ClipPath(Path path) { Ops.Add("clip " + path.Shape); return true; }
        public void DrawColor(Color color) => Ops.Add("color " + color);
        public void DrawPath(Path path, Paint paint) => Ops.Add($"path {path.Shape} {paint}");
        public void DrawRoundRect(RectF r, float rx, float ry, Paint paint) => Ops.Add($"roundrect({r.Left},{r.Top},{r.Right},{r.Bottom}) {rx},{ry} {paint}");
        internal void DrawView(Android.Views.View view) => Ops.Add("view " + view.GetType().Name);
    }

    public class SurfaceTexture : Java.Lang.Object { }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }
        public void Recycle() => IsRecycled = true;
        /// <summary>As Android: the source itself when it has the size asked for.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => src.Width == dstWidth && src.Height == dstHeight ? src : new Bitmap(dstWidth, dstHeight);
    }

    public static class BitmapFactory
    {
        /// <summary>Reads a PNG's size from its header; null for anything else.</summary>
        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName)) return null;
            var head = File.ReadAllBytes(pathName);
            if (head.Length < 24 || !head.Take(8).SequenceEqual(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 })) return null;
            int Int(int at) => head[at] << 24 | head[at + 1] << 16 | head[at + 2] << 8 | head[at + 3];
            return new Bitmap(Int(16), Int(20));
        }
    }

    public class Typeface : Java.Lang.Object
    {
        public string Asset { get; private set; }

        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            try
            {
                mgr.Open(path).Dispose();
            }
            catch (Java.IO.IOException)
            {
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            }
            return new Typeface { Asset = path };
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public (Color Color, PorterDuff.Mode Mode)? ColorFilter { get; private set; }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = (color, mode);
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public Color Color { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }
        public float CornerRadius { get; private set; }
        public void SetColor(Color color) => Color = color;
        public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }
        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum LayerType { None, Software }
    public enum MotionEventActions { Down, Up }
    [Flags] public enum GravityFlags { CenterHorizontal = 1, Center = 17 }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 128 }

    public class MotionEvent : Java.Lang.Object
    {
        float x, y;
        public MotionEventActions Action { get; private set; }
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public float GetX() => x;
        public float GetY() => y;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, x = x, y = y };
    }

    public class Surface : Java.Lang.Object
    {
        public Surface(SurfaceTexture surfaceTexture) { }
        public void Release() { }
    }

    public class View : Java.Lang.Object
    {
        ViewStates visibility;
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public string ContentDescription { get; set; }
        public bool Focusable { get; set; }
        public LayerType LayerType { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }
        public bool IsAttachedToWindow { get; private set; }

        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;
        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);
        /// <summary>
        /// Both do nothing here: Android's Invalidate schedules a redraw, and BringToFront moves
        /// the view to the end of its parent's children.
        /// </summary>
        public void Invalidate() { }
        public void BringToFront() { }

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value) return;
                visibility = value;
                // Only this view is told; on Android a ViewGroup passes the change on to every
                // descendant.
                OnVisibilityChanged(this, value);
            }
        }

        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }

        /// <summary>host: gives the view its place (in pixels) as a layout pass does.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            Left = l; Top = t; Width = r - l; Height = b - t;
            // changed is always true here; Android passes true only when the bounds differ from
            // the last layout.
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }

        public virtual void DispatchAttached(bool attached)
        {
            if (IsAttachedToWindow == attached) return;
            IsAttachedToWindow = attached;
            if (attached) OnAttachedToWindow(); else OnDetachedFromWindow();
        }

        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }

        /// <summary>The window stops in the background (its hardware resources are destroyed) or starts again.</summary>
        internal virtual void SetWindowStopped(bool stopped) { }

        public virtual void DispatchConfigurationChanged(Configuration newConfig) => OnConfigurationChanged(newConfig);
        protected virtual void OnConfigurationChanged(Configuration newConfig) { }

        public virtual void Draw(Canvas canvas)
        {
            canvas.DrawView(this);
            DispatchDraw(canvas);
        }

        protected virtual void DispatchDraw(Canvas canvas) { }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public event EventHandler<TouchEventArgs> Touch;

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch == null) return OnTouchEvent(e);
            var args = new TouchEventArgs(true, e);
            // A handler that sets Handled to false makes this return false without calling
            // OnTouchEvent, whereas Xamarin.Android then falls through to OnTouchEvent.
            Touch(this, args);
            return args.Handled;
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;
    }

    /// <summary>
    /// This ViewGroup passes touches to no child, unlike Android's, which dispatches each touch to
    /// the child under the touch point.
    /// </summary>
    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams
        {
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => children[index];

        public void AddView(View child)
        {
            child.LayoutParameters ??= new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            // A child that already has a parent is added again without complaint; Android throws
            // IllegalStateException for that.
            children.Add(child);
            child.Parent = this;
            if (IsAttachedToWindow) child.DispatchAttached(true);
        }

        public void RemoveView(View child)
        {
            if (!children.Remove(child)) return;
            child.Parent = null;
            child.DispatchAttached(false);
        }

        public override void DispatchAttached(bool attached)
        {
            base.DispatchAttached(attached);
            foreach (var child in children.ToList()) child.DispatchAttached(attached);
        }

        internal override void SetWindowStopped(bool stopped)
        {
            foreach (var child in children.ToList()) child.SetWindowStopped(stopped);
        }

        public override void DispatchConfigurationChanged(Configuration newConfig)
        {
            base.DispatchConfigurationChanged(newConfig);
            foreach (var child in children.ToList().Where(c => c.Parent == this)) child.DispatchConfigurationChanged(newConfig);
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var child in children.ToList()) DrawChild(canvas, child, 0);
        }

        protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime)
        {
            child.Draw(canvas);
            return false;
        }
    }

    /// <summary>Detects flings as Android does: past the touch slop (8 dp) and faster than 50 dp/s.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener { bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY); }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
        }

        readonly Context context;
        readonly IOnGestureListener listener;
        MotionEvent down;

        public GestureDetector(Context context, IOnGestureListener listener) { this.context = context; this.listener = listener; }

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down) down = e;
            if (e.Action != MotionEventActions.Up || down == null) return false;
            var first = down;
            down = null;
            float density = context.Resources.DisplayMetrics.Density, seconds = (e.EventTime - first.EventTime) / 1000f;
            float dx = e.GetX() - first.GetX(), dy = e.GetY() - first.GetY();
            if (seconds <= 0 || Math.Max(Math.Abs(dx), Math.Abs(dy)) <= 8 * density) return false;
            // Velocity here is the average over the whole gesture from Down to Up. Android's comes
            // from a velocity tracker over the latest movements and is capped at the maximum fling
            // velocity.
            float vx = dx / seconds, vy = dy / seconds;
            return Math.Max(Math.Abs(vx), Math.Abs(vy)) > 50 * density && listener.OnFling(first, e, vx, vy);
        }
    }

    /// <summary>Its surface becomes available (through the main queue) once attached, and is destroyed
    /// when detached; likewise when its window stops and starts again.</summary>
    public class TextureView : View
    {
        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
        }

        SurfaceTexture texture;
        public TextureView(Context context) : base(context) { }
        public ISurfaceTextureListener SurfaceTextureListener { get; set; }

        protected override void OnAttachedToWindow() => Android.OS.Looper.Post(() =>
        {
            if (!IsAttachedToWindow || texture != null) return;
            texture = new SurfaceTexture();
            SurfaceTextureListener?.OnSurfaceTextureAvailable(texture, Width, Height);
        });

        protected override void OnDetachedFromWindow()
        {
            if (texture == null) return;
            var destroyed = texture;
            texture = null;
            // The listener's return value is ignored; on Android, returning true lets the view
            // release the texture, and false leaves that to the app.
            SurfaceTextureListener?.OnSurfaceTextureDestroyed(destroyed);
        }

        internal override void SetWindowStopped(bool stopped)
        {
            if (stopped) OnDetachedFromWindow(); else OnAttachedToWindow();
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Hint { get; set; }
        public Typeface Typeface { get; set; }
        public float TextSize { get; set; } = 14;
        public Color CurrentTextColor { get; private set; }
        public Color CurrentHintTextColor { get; private set; }
        public Color HighlightColor { get; private set; }
        public bool IsCursorVisible { get; private set; }
        public bool IsSingleLine { get; private set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;
        public void SetHighlightColor(Color color) => HighlightColor = color;
        public void SetCursorVisible(bool visible) => IsCursorVisible = visible;
        public void SetSingleLine(bool singleLine) => IsSingleLine = singleLine;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }
    public class Button : TextView { public Button(Context context) : base(context) { } }
    public class ImageView : View { public ImageView(Context context) : base(context) { } }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public Drawable IndeterminateDrawable { get; } = new Drawable();
        public Drawable ProgressDrawable { get; } = new Drawable();
    }

    public class ListView : ViewGroup { public ListView(Context context) : base(context) { } }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public GravityFlags Gravity { get; private set; }
        /// <summary>
        /// Both ORs the gravity into what is already there. Android replaces only the horizontal or
        /// vertical part, so an earlier setting for that axis drops out.
        /// </summary>
        public void SetHorizontalGravity(GravityFlags gravity) => Gravity |= gravity;
        public void SetVerticalGravity(GravityFlags gravity) => Gravity |= gravity;
    }

    public class MediaController : ViewGroup
    {
        public interface IMediaPlayerControl
        {
            int AudioSessionId { get; }
            int BufferPercentage { get; }
            int CurrentPosition { get; }
            int Duration { get; }
            bool IsPlaying { get; }
            bool CanPause();
            bool CanSeekBackward();
            bool CanSeekForward();
            void Pause();
            void SeekTo(int pos);
            void Start();
        }

        public MediaController(Context context) : base(context) { }
        public bool IsShown { get; private set; }
        public IMediaPlayerControl MediaPlayer { get; private set; }
        public View Anchor { get; private set; }
        /// <summary>
        /// Show keeps the controller shown until Hide is called, without the timeout that Android's
        /// Show applies.
        /// </summary>
        public void Show() => IsShown = true;
        public void Hide() => IsShown = false;
        public void SetMediaPlayer(IMediaPlayerControl player) => MediaPlayer = player;
        public void SetAnchorView(View view) => Anchor = view;

        /// <summary>host: the play/pause button, and the seek bar (of 1000 steps over the duration) let go at a
        /// step; both go through the control handed to the controller.</summary>
        public void PressPlayPause()
        {
            if (!MediaPlayer.IsPlaying) MediaPlayer.Start();
            else if (MediaPlayer.CanPause()) MediaPlayer.Pause();
        }

        public void SeekBarTo(int progress) => MediaPlayer.SeekTo((int)((long)MediaPlayer.Duration * progress / 1000));
    }
}

namespace Android.Webkit
{
    public interface IValueCallback { void OnReceiveValue(Java.Lang.Object value); }

    public class WebSettings
    {
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
    }

    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        /// <summary>
        /// Only stores the address; nothing is loaded or rendered.
        /// </summary>
        public void LoadUrl(string url) => Url = url;
    }
}
