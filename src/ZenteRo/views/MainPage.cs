using System;
using System.Collections.Generic;
using Xamarin.Forms;
using zentero.data;

namespace ZenteRo.views
{
    /// <summary>
    /// The app's page: its content lies in an AbsoluteLayout, with the menu panel (opened and closed
    /// by horizontal flings) and the badge for new push entries.
    /// </summary>
    public class MainPage : ContentPage
    {
        /// <summary>The region the app shows.</summary>
        public static instanceConfigItem instanceConfig;

        /// <summary>Entries announced by pushes for the shown region.</summary>
        public static List<notificationItem> notifications = new List<notificationItem>();

        static MainPage current;
        readonly StackLayout menuPanel = new StackLayout { StyleId = "menu", IsVisible = false };
        readonly BoxView badge = new BoxView { StyleId = "badge", IsVisible = false, Color = Color.Red };

        public MainPage()
        {
            current = this;
            Content = new AbsoluteLayout { Children = { menuPanel, badge } };
        }

        /// <summary>Shows or hides the badge on the main thread.</summary>
        public static void SetBadge(bool visible)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (current != null)
                {
                    current.badge.IsVisible = visible;
                }
            });
        }

        /// <summary>
        /// A horizontal fling opens (to the right) or closes (to the left) the menu panel; points are in dp.
        /// </summary>
        public bool GestureMovement(Point firstTouch, Point currentTouch, float velocityX, float velocityY)
        {
            double dx = currentTouch.X - firstTouch.X, dy = currentTouch.Y - firstTouch.Y;
            if (Math.Abs(dx) <= Math.Abs(dy))
            {
                return false;
            }
            menuPanel.IsVisible = dx > 0;
            return true;
        }
    }
}
