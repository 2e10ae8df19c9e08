/*
 * Checks the app's custom Xamarin.Forms renderers on Android by rendering elements through the
 * AppTest base and asserting on the native views they produce. Gestures are simulated by sending a
 * down/up MotionEvent pair to the activity's content view. Drawing is checked by laying a renderer
 * out at a fixed size and comparing the operations recorded on a Canvas. Some tests change
 * platform state before rendering, such as the reported SDK level or the asset root, and the asset
 * root is restored in a finally block so later tests still find their files.
 */
using System.IO;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZenteRo.Droid;
using ZenteRo.Shared;
using ZenteRo.views;
using AColor = Android.Graphics.Color;

namespace ZenteRo.Tests
{
    public class ControlTests : AppTest
    {
        /// <summary>
        /// Sends a Down at (x1,y1) with event time 0 and an Up at (x2,y2) with event time ms, so ms
        /// is the gesture's duration. The result is whether the view handled the Up, which the menu
        /// tests use to tell a recognised fling from an ignored move. The Down result is discarded.
        /// </summary>
        static bool Swipe(Android.Views.View view, float x1, float y1, float x2, float y2, long ms)
        {
            view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x1, y1, 0));
            return view.DispatchTouchEvent(MotionEvent.Obtain(0, ms, MotionEventActions.Up, x2, y2, 0));
        }

        /// <summary>
        /// Lays the renderer's view out at (0,0)-(width,height) before drawing, so that
        /// size-dependent shapes such as circle centres and radii come from these numbers. Returns
        /// the canvas's recorded operations in drawing order.
        /// </summary>
        static string[] Draw(IVisualElementRenderer renderer, int width, int height)
        {
            renderer.View.Layout(0, 0, width, height);
            var canvas = new Canvas();
            renderer.View.Draw(canvas);
            return canvas.Ops.ToArray();
        }

        [Fact]
        public void FlingOnMainPageOpensAndClosesMenu()
        {
            var menu = OnMainPage("menu");

            // A 500 px left-to-right move with 10 px of vertical drift, done in 100 ms, counts as
            // a fling and opens the menu; the same move reversed closes it again.
            Assert.True(Swipe(Activity.ContentView, 100, 410, 600, 400, 100));
            Assert.True(menu.IsVisible);
            Assert.True(Swipe(Activity.ContentView, 600, 400, 100, 410, 100));
            Assert.False(menu.IsVisible);
        }

        [Fact]
        public void SlowOrVerticalMoveLeavesMenu()
        {
            var menu = OnMainPage("menu");

            // The same 500 px horizontal distance spread over 60000 ms is too slow. The second
            // move is mainly vertical (10 px across, 800 px down). Neither is handled, and the
            // menu stays hidden.
            Assert.False(Swipe(Activity.ContentView, 100, 400, 600, 400, 60000));
            Assert.False(Swipe(Activity.ContentView, 600, 100, 610, 900, 100));
            Assert.False(menu.IsVisible);
        }

        [Fact]
        public void CircledImageDrawsClippedCircleWithFillAndBorder()
        {
            var renderer = Render(new CircledImage { FillColor = Xamarin.Forms.Color.Red, BorderColor = Xamarin.Forms.Color.Blue });

            // For a 100x80 layout the circle is centred at (50,40) with radius 39. The fill and
            // the child ImageView are drawn between save and restore, inside the clip. The 2 px
            // anti-aliased blue border is stroked after restore, so the clip does not cut it.
            Assert.Equal(new[] { "view CircledImageRenderer", "save", "clip circle(50,40,39)", "color #FFFF0000", "view ImageView", "restore",
                "path circle(50,40,39) Stroke 2 #FF0000FF aa" }, Draw(renderer, 100, 80));
        }

        [Fact]
        public void MenuImageDrawsCircleWithFillAndBorder()
        {
            var renderer = Render(new MenuImage { FillColor = Xamarin.Forms.Color.White, BorderColor = Xamarin.Forms.Color.Black, Content = new Image() });

            // MenuImage on 100x100 uses radius 45 and a 3 px border. Its Content image is drawn
            // through its own ImageRenderer inside the clip.
            Assert.Equal(new[] { "view MenuImageRenderer", "save", "clip circle(50,50,45)", "color #FFFFFFFF", "view ImageRenderer", "view ImageView", "restore",
                "path circle(50,50,45) Stroke 3 #FF000000 aa" }, Draw(renderer, 100, 100));
        }

        [Theory]
        [InlineData(17, LayerType.Software)]
        [InlineData(18, LayerType.None)]
        public void CircleClippingNeedsSoftwareLayerBelowApi18(int sdk, LayerType layer)
        {
            // The reported API level is set before rendering. At 17 both circle renderers switch
            // to a software layer; at 18 they keep no layer.
            Build.VERSION.SdkInt = (BuildVersionCodes)sdk;

            Assert.Equal(layer, Render(new CircledImage()).View.LayerType);
            Assert.Equal(layer, Render(new MenuImage()).View.LayerType);
        }

        [Fact]
        public void ExtendedFrameGetsRoundedBackgroundAndShowsContent()
        {
            var content = new Label();
            var renderer = Render(new ExtendedFrame { BackgroundColor = Xamarin.Forms.Color.White, OutlineColor = Xamarin.Forms.Color.Black, BorderWidth = 2, BorderRadius = 8, Content = content });

            // The rounded frame comes from a GradientDrawable background carrying the element's
            // BackgroundColor, BorderWidth, OutlineColor and BorderRadius.
            var background = (GradientDrawable)renderer.View.Background;
            Assert.Equal(new AColor(255, 255, 255), background.Color);
            Assert.Equal(2, background.StrokeWidth);
            Assert.Equal(AColor.Black, background.StrokeColor);
            Assert.Equal(8, background.CornerRadius);
            // The content label must be rendered as the first native child of the frame's
            // ViewGroup.
            Assert.Same(content, ((IVisualElementRenderer)((ViewGroup)renderer.View).GetChildAt(0)).Element);
        }

        [Fact]
        public void ListRowsAreRenderedByListItemRenderer()
        {
            // Two string items, with a template that binds the label text to the item itself
            // through the path ".".
            var list = new Xamarin.Forms.ListView { ItemsSource = new[] { "Termin", "Ort" }, ItemTemplate = new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, ".");
                return new ViewCell { View = label };
            }) };
            var rows = ((ListViewRenderer)Render(list)).Control;
            var cells = list.TemplatedItems.Cast<ViewCell>().ToList();

            // Each templated ViewCell must resolve to ViewCellListItemRenderer in the registrar.
            // Each native row must hold the renderer of the matching cell's view, in the same
            // order.
            Assert.All(cells, cell => Assert.IsType<ViewCellListItemRenderer>(Registrar.Registered.GetHandlerForObject<CellRenderer>(cell)));
            Assert.Equal(cells.Select(c => c.View), Enumerable.Range(0, rows.ChildCount).Select(i => ((IVisualElementRenderer)rows.GetChildAt(i)).Element));
            // Through the "." binding, the second cell shows the second item.
            Assert.Equal("Ort", ((Label)cells[1].View).Text);
        }

        [Fact]
        public void AccessibilityPropertiesReachControlAndFollowChanges()
        {
            var label = new Label();
            // Both attached properties are set before rendering, so the first asserts check the
            // initial transfer. The later setters check that changes reach the control that
            // already exists.
            AccessibilityEffect.SetAccessibilityLabel(label, "Termine");
            AccessibilityEffect.SetInAccessibleTree(label, true);
            var control = ((LabelRenderer)Render(label)).Control;

            Assert.Equal("Termine", control.ContentDescription);
            Assert.True(control.Focusable);
            AccessibilityEffect.SetAccessibilityLabel(label, "Neue Termine");
            Assert.Equal("Neue Termine", control.ContentDescription);
            AccessibilityEffect.SetInAccessibleTree(label, false);
            Assert.False(control.Focusable);
            // Changing the properties must not attach a second effect.
            Assert.Single(label.Effects);
        }

        [Fact]
        public void ProgressBarIsTintedWithBarColorAlsoWhenChanged()
        {
            var bar = new ColorProgressBar { BarColor = Xamarin.Forms.Color.Green };
            var control = ((ProgressBarRenderer)Render(bar)).Control;

            // The tint is applied as a SrcIn colour filter. The initial colour is checked on the
            // indeterminate drawable. After a change, both the indeterminate and the progress
            // drawable carry the new colour.
            Assert.Equal((Xamarin.Forms.Color.Green.ToAndroid(), PorterDuff.Mode.SrcIn), control.IndeterminateDrawable.ColorFilter);
            bar.BarColor = Xamarin.Forms.Color.Red;
            Assert.Equal((AColor.Red, PorterDuff.Mode.SrcIn), control.IndeterminateDrawable.ColorFilter);
            Assert.Equal((AColor.Red, PorterDuff.Mode.SrcIn), control.ProgressDrawable.ColorFilter);
        }

        /// <summary>
        /// Shared checks for Editor and Entry. The text is black and both the renderer view and the
        /// native control have transparent backgrounds. The mCursorDrawableRes field, read through
        /// JNIEnv, is 0. A 2 px black rounded rectangle with radius 5 covers the full 200x40 bounds
        /// and is drawn before the EditText.
        /// </summary>
        static void AssertBorderedBlackText(IVisualElementRenderer renderer, TextView control)
        {
            Assert.Equal(AColor.Black, control.CurrentTextColor);
            Assert.Equal(AColor.Transparent, ((ColorDrawable)renderer.View.Background).Color);
            Assert.Equal(AColor.Transparent, ((ColorDrawable)control.Background).Color);
            Assert.Equal(0, JNIEnv.Fields[(control.Handle, JNIEnv.GetFieldID(JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I"))]);
            Assert.Equal(new[] { "view " + renderer.GetType().Name, "roundrect(0,0,200,40) 5,5 Stroke 2 #FF000000", "view EditText" }, Draw(renderer, 200, 40));
        }

        [Fact]
        public void EditorHasBlackTextAndRoundedBorder()
        {
            // The renderer is checked by full name because the app's EditorRenderer shares its
            // short name with the Xamarin.Forms base class it is cast to.
            var renderer = (Xamarin.Forms.Platform.Android.EditorRenderer)Render(new Editor());

            Assert.Equal("ZenteRo.Shared.EditorRenderer", renderer.GetType().FullName);
            AssertBorderedBlackText(renderer, renderer.Control);
        }

        [Fact]
        public void EntryAddsHintCursorAndHighlight()
        {
            var renderer = (Xamarin.Forms.Platform.Android.EntryRenderer)Render(new Entry { Placeholder = "Name" });
            var control = renderer.Control;

            AssertBorderedBlackText(renderer, control);
            // Besides the shared border checks, the entry shows its placeholder as a light grey
            // hint, keeps the cursor visible and highlights selections in red.
            Assert.Equal("Name", control.Hint);
            Assert.Equal(AColor.LightGray, control.CurrentHintTextColor);
            Assert.True(control.IsCursorVisible);
            Assert.Equal(AColor.Red, control.HighlightColor);
        }

        [Fact]
        public void EmptyPlaceholderGivesNoHintAndOldDevicesKeepBackgrounds()
        {
            // The API level is set to 15 before either control is rendered. At that level neither
            // the entry nor the editor gets a background, and an empty Placeholder leaves the hint
            // null.
            Build.VERSION.SdkInt = (BuildVersionCodes)15;

            var renderer = (Xamarin.Forms.Platform.Android.EntryRenderer)Render(new Entry { Placeholder = "" });

            Assert.Null(renderer.Control.Hint);
            Assert.Null(renderer.Background);
            Assert.Null(Render(new Editor()).View.Background);
        }

        [Fact]
        public void FilterButtonPaddingReachesControl()
        {
            // The horizontal padding of 7.5 arrives on the native button as 7; the vertical 2
            // passes through unchanged.
            var renderer = (ButtonRenderer)Render(new TerminFilter.FilterButton { Padding = new Thickness(7.5, 2, 7.5, 2) });

            Assert.Equal((7, 2, 7, 2), renderer.Control.Padding);
        }

        [Fact]
        public void TextLabelGetsCachedFontSizeAndLines()
        {
            // Bold font, size 18 and three lines: the control must be multi-line with MaxLines 3.
            var label = new TextLabel { CustomFont = TextLabel.FontStyle.OpenSansBold, CustomFontSize = 18, Lines = 3 };
            var control = ((LabelRenderer)Render(label)).Control;

            Assert.Equal("OpenSans-Bold-webfont.ttf", control.Typeface.Asset);
            Assert.Equal(18, control.TextSize);
            Assert.False(control.IsSingleLine);
            Assert.Equal(3, control.MaxLines);
            // A second label with the same font style must get the very same Typeface instance, so
            // typefaces are cached per style rather than loaded per label.
            Assert.Same(control.Typeface, ((LabelRenderer)Render(new TextLabel { CustomFont = TextLabel.FontStyle.OpenSansBold })).Control.Typeface);

            // Changing CustomFont after rendering swaps the typeface on the live control.
            label.CustomFont = TextLabel.FontStyle.FontAwesomeSolid;
            Assert.Equal("Font Awesome 5 Pro-Solid-900.otf", control.Typeface.Asset);
        }

        [Fact]
        public void FontChoiceSharesCamptonKeepsDefaultAndFailsOnMissingAsset()
        {
            var campton = ((LabelRenderer)Render(new TextLabel { CustomFont = TextLabel.FontStyle.Campton })).Control.Typeface;
            Assert.Equal("Rene Bieder - Campton Light.otf", campton.Asset);
            // Campton and CamptonHeadline share one Typeface instance. A label without CustomFont
            // keeps a null typeface.
            Assert.Same(campton, ((LabelRenderer)Render(new TextLabel { CustomFont = TextLabel.FontStyle.CamptonHeadline })).Control.Typeface);
            Assert.Null(((LabelRenderer)Render(new TextLabel())).Control.Typeface);

            var assets = AssetManager.Root;
            // An empty temporary folder as the asset root makes the font file missing, and this
            // must surface as a Java RuntimeException while rendering. The finally block restores
            // the root so other tests still find their assets.
            AssetManager.Root = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Assert.Throws<Java.Lang.RuntimeException>(() => Render(new TextLabel { CustomFont = TextLabel.FontStyle.FontAwesomeBrand }));
            }
            finally
            {
                AssetManager.Root = assets;
            }
        }
    }
}
