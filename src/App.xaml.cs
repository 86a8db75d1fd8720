/*
 * Builds the app shell and wires messages that let web content open modal screens. The root is a
 * navigation page on the environment list, and handlers open a print page or a help page as modal
 * screens, or close the top modal screen. The JavaScript bridge sends these messages, so the open
 * requests are pushed through the main thread.
 */
using Xamarin.Forms;

namespace DorteLor
{

    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // The bar colors set here are repeated on each modal navigation page pushed below, so
            // every screen's bar matches.
            MainPage = new NavigationPage(new EnvironmentList())
            {
                BarBackgroundColor = Color.MidnightBlue,
                BarTextColor = Color.White,
            };
            MessagingCenter.Subscribe<App, string>(Application.Current, "OpenPageForPrinting",
            (sender, arg) =>
            {

                // The message can arrive on a non-UI thread, such as the web view's script thread,
                // and navigation has to run on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage.Navigation.PushModalAsync(new NavigationPage(new PrintWebView(arg))
                    {
                        BarBackgroundColor = Color.MidnightBlue,
                        BarTextColor = Color.White,
                    });
                });

            });
            MessagingCenter.Subscribe<App, string>(Application.Current, "openOnlineHelp",
            (sender, arg) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    MainPage.Navigation.PushModalAsync(new NavigationPage(new HelpView(arg))
                    {
                        BarBackgroundColor = Color.MidnightBlue,
                        BarTextColor = Color.White,
                    });
                });

            });
            MessagingCenter.Subscribe<App, string>(Application.Current, "backtoserverlist",
            (sender, arg) =>
            {
                    MainPage.Navigation.PopModalAsync();
            });
            // On Android, the window resizes when the soft keyboard opens, so inputs in the web
            // view stay visible instead of covered.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
