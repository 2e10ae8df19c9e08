using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZenteRo.Shared;
using ZenteRo.views;

namespace ZenteRo.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void LaunchShowsMainPageWithDisplaySettingsAndTexts()
        {
            var page = (IVisualElementRenderer)Activity.ContentView;
            Assert.IsType<MainPageRenderer>(page);
            Assert.IsType<MainPage>(page.Element);
            Assert.Same(Application.Current.MainPage, page.Element);
            Assert.IsType<AbsoluteLayout>(((MainPage)page.Element).Content);
            Assert.Equal(1, ((ViewGroup)page).ChildCount);
            Assert.True(page.View.IsAttachedToWindow);
            Assert.All(new[] { "menu", "badge" }, id => Assert.Equal(ViewStates.Invisible, OnScreen(id)));

            Assert.Equal(2, LayoutSettings.appDisplayDensity);
            Assert.Equal(540, LayoutSettings.appContainerWidth);
            Assert.Equal(960, LayoutSettings.appContainerHeight);
            Assert.Equal("Velsazo", AppResourceTexts.appTitle);
        }
    }
}
