/*
 * Declares Xamarin.Forms controls that add only bindable properties to stock views: fill, border
 * and bar colours, border width, corner radius, font choice, font size and line count. It also
 * declares an attached-property routing effect that puts the platform accessibility effect on any
 * view whose accessibility label or tree flag gets set. Every property keeps its value in the
 * bindable store through GetValue and SetValue, so it can be bound, styled or set from XAML.
 */
using System.Linq;
using Xamarin.Forms;

namespace ZenteRo.Shared
{
    /// <summary>An image drawn in a circle with fill and border.</summary>
    public class CircledImage : Image
    {
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(CircledImage), Color.Transparent);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CircledImage), Color.Transparent);
        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    }

    /// <summary>A frame with a border of its own width and rounded corners.</summary>
    public class ExtendedFrame : Frame
    {
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(ExtendedFrame), 0);
        /// <summary>
        /// The default is written 0.0 because BindableProperty.Create rejects a default whose type
        /// differs from the property's double. BorderWidth is an int, so it takes 0.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(double), typeof(ExtendedFrame), 0.0);
        public int BorderWidth { get => (int)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public double BorderRadius { get => (double)GetValue(BorderRadiusProperty); set => SetValue(BorderRadiusProperty, value); }
    }

    /// <summary>A progress bar in its own colour.</summary>
    public class ColorProgressBar : ProgressBar
    {
        /// <summary>
        /// Color.Default is Xamarin.Forms' marker for "no colour chosen", not a particular colour.
        /// </summary>
        public static readonly BindableProperty BarColorProperty = BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(ColorProgressBar), Color.Default);
        public Color BarColor { get => (Color)GetValue(BarColorProperty); set => SetValue(BarColorProperty, value); }
    }

    /// <summary>The filter bar of the appointment list.</summary>
    public class TerminFilter : StackLayout
    {
        public class FilterButton : Button
        {
        }
    }

    /// <summary>A label in one of the app's fonts, with its own size and line count.</summary>
    public class TextLabel : Label
    {
        public enum FontStyle
        {
            Default, FontAwesomeBrand, FontAwesomeLightAccent, FontAwesomeSolid, FontAwesomeRegularAccent,
            Campton, CamptonHeadline, OpenSans, OpenSansItalic, OpenSansBold
        }

        public static readonly BindableProperty CustomFontProperty = BindableProperty.Create(nameof(CustomFont), typeof(FontStyle), typeof(TextLabel), FontStyle.Default);
        /// <summary>
        /// 0.0 rather than 0 for the same type check as BorderRadius. Lines below starts at 1.
        /// </summary>
        public static readonly BindableProperty CustomFontSizeProperty = BindableProperty.Create(nameof(CustomFontSize), typeof(double), typeof(TextLabel), 0.0);
        public static readonly BindableProperty LinesProperty = BindableProperty.Create(nameof(Lines), typeof(int), typeof(TextLabel), 1);
        public FontStyle CustomFont { get => (FontStyle)GetValue(CustomFontProperty); set => SetValue(CustomFontProperty, value); }
        public double CustomFontSize { get => (double)GetValue(CustomFontSizeProperty); set => SetValue(CustomFontSizeProperty, value); }
        public int Lines { get => (int)GetValue(LinesProperty); set => SetValue(LinesProperty, value); }
    }

    /// <summary>
    /// Accessibility label and tree flag for any view; setting either adds the platform's
    /// AddAccessibilityEffect to the view.
    /// </summary>
    public class AccessibilityEffect : RoutingEffect
    {
        /// <summary>
        /// The names given to CreateAttached match the static Get and Set methods below, which is
        /// how XAML finds an attached property written as AccessibilityEffect.AccessibilityLabel.
        /// </summary>
        public static readonly BindableProperty AccessibilityLabelProperty = BindableProperty.CreateAttached("AccessibilityLabel", typeof(string), typeof(AccessibilityEffect), null, propertyChanged: AddEffect);
        public static readonly BindableProperty InAccessibleTreeProperty = BindableProperty.CreateAttached("InAccessibleTree", typeof(bool), typeof(AccessibilityEffect), false, propertyChanged: AddEffect);

        /// <summary>
        /// RoutingEffect resolves this id, a resolution group name and an effect name joined by a
        /// dot, to the platform effect exported under that id.
        /// </summary>
        public AccessibilityEffect() : base("ZenteRo.AddAccessibilityEffect")
        {
        }

        public static string GetAccessibilityLabel(BindableObject view) => (string)view.GetValue(AccessibilityLabelProperty);
        public static void SetAccessibilityLabel(BindableObject view, string value) => view.SetValue(AccessibilityLabelProperty, value);
        public static bool GetInAccessibleTree(BindableObject view) => (bool)view.GetValue(InAccessibleTreeProperty);
        public static void SetInAccessibleTree(BindableObject view, bool value) => view.SetValue(InAccessibleTreeProperty, value);

        /// <summary>
        /// Runs only when a value really changes, so setting InAccessibleTree to its default false
        /// adds nothing. Setting the label and then the flag adds a single effect, because the
        /// second call finds the first.
        /// </summary>
        static void AddEffect(BindableObject bindable, object oldValue, object newValue)
        {
            // Attached properties can sit on any BindableObject, but only a View has Effects, so
            // other objects are left alone. The effect is never removed here, so clearing the
            // label later keeps it on the view.
            if (bindable is View view && !view.Effects.OfType<AccessibilityEffect>().Any())
            {
                view.Effects.Add(new AccessibilityEffect());
            }
        }
    }
}
