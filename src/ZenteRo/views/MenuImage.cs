using Xamarin.Forms;

namespace ZenteRo.views
{
    /// <summary>A menu entry's image, drawn in a circle with fill and border.</summary>
    public class MenuImage : ContentView
    {
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(MenuImage), Color.Transparent);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(MenuImage), Color.Transparent);
        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    }
}
