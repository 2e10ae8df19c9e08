using System;
using Xamarin.Forms;
using ZenteRo.views;

namespace ZenteRo
{
    public class App : Application
    {
        /// <summary>Message to the platform: landscape allowed (true) or portrait only (false).</summary>
        public const string ScreenOrientationMessage = "SetScreenOrientation";

        /// <summary>True between OnSleep and OnResume.</summary>
        public static bool appIsSleeping;

        /// <summary>Region of the kiosk mode; 0 = no kiosk.</summary>
        public static int KioskGnr;

        public enum MessageBoxButtons { Ok, Cancel, OkCancel }

        public class MessageBoxResult
        {
            public MessageBoxButtons ButtonClicked { get; set; }
        }

        public App()
        {
            MainPage = new MainPage();
        }

        protected override void OnSleep()
        {
            appIsSleeping = true;
        }

        protected override void OnResume()
        {
            appIsSleeping = false;
        }

        /// <summary>
        /// Shows the dialog on the main thread and reports the button pressed to the callback (may be null).
        /// </summary>
        public static void GetMessageBoxDialog(string title, string text, MessageBoxButtons buttons, Action<object, MessageBoxResult> callback)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var page = Current.MainPage;
                var clicked = buttons;
                if (buttons == MessageBoxButtons.OkCancel)
                {
                    clicked = await page.DisplayAlert(title, text, "OK", "Abbrechen") ? MessageBoxButtons.Ok : MessageBoxButtons.Cancel;
                }
                else
                {
                    await page.DisplayAlert(title, text, buttons == MessageBoxButtons.Ok ? "OK" : "Abbrechen");
                }
                callback?.Invoke(page, new MessageBoxResult { ButtonClicked = clicked });
            });
        }

        public static void SetScreenOrientation(bool allowLandscape)
        {
            MessagingCenter.Send((App)Current, ScreenOrientationMessage, allowLandscape);
        }
    }
}
