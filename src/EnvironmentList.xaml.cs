/*
 * Picks the server environment to open and sends the user there. The constructor checks
 * connectivity, then either prompts for a server or reuses the saved one, and fetches its
 * environments through ServerService. It binds the list when there are several and opens MainPage
 * directly when there is one. Errors found while constructing are stored in ServerIssue, ErrorType
 * and ErrorMsg and shown later by OnAppearing, but errors after the server prompt are shown at
 * once. ServerDialog returns a task that completes with the typed text or null.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Settings;

using Xamarin.Forms;

namespace DorteLor
{
    public partial class EnvironmentList : ContentPage
    {
        /// <summary>
        /// Set when the constructor hits a problem it cannot show yet; OnAppearing shows one alert
        /// and then clears it.
        /// </summary>
        public bool ServerIssue { get; set; }
        /// <summary>
        /// Copied from the failing entry's errType; it stays 0 when the device is offline, which
        /// leads to the generic network alert.
        /// </summary>
        public int ErrorType { get; set; }
        /// <summary>
        /// Shown only when ErrorType is -1, where it holds the exception message.
        /// </summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// Each lookup through this service is a synchronous request, so the caller waits for the
        /// response or the failure.
        /// </summary>
        ServerService svc = new ServerService();

        public EnvironmentList()
        {
            InitializeComponent();
            // Offline: ErrorType stays 0 so OnAppearing reports a network problem, and the server
            // lookup is skipped.
            if (!CrossConnectivity.Current.IsConnected)
            {
                ServerIssue = true;
                return;
            }

            // AskServer is async void and returns at its first await, so the constructor finishes
            // and the page appears before the user answers.
            if (Settings.LastUsedServer == "") AskServer();
            else
            {
                string url = Settings.LastUsedServer;
                List<Environment> environments = svc.GetServerEnvironment(url);
                // GetServerEnvironment always returns at least one entry: either the parsed list
                // or a single error entry, so environments[0] carries any error.
                if (environments[0].errType != 0)
                {
                    ServerIssue = true;
                    ErrorType = environments[0].errType;
                    ErrorMsg = environments[0].Description;
                    return;
                }

                // A server returning zero environments would make environments[0] above throw, so
                // the list always has one or more items here.
                if (environments.Count > 1) //Show environment list if more than one value
                {
                    ServerIssue = false;
                    BindingContext = environments;
                }
                else
                {
                    GoDirect(environments[0]); //Go direct if only one value in environment list
                }
            }
        }

        /// <summary>
        /// Async void, so callers continue without waiting for MainPage to be pushed.
        /// </summary>
        async void GoDirect(Environment environment)
        {
            await Navigation.PushModalAsync(new MainPage(environment));
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            AskServer();
        }

        async void OnListViewItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Manually deselect item.
            (sender as ListView).SelectedItem = null;

            // Clearing SelectedItem above raises this handler again with a null item, which this
            // check skips.
            if (args.SelectedItem != null)
            {
                Environment environment = args.SelectedItem as Environment;
                await Navigation.PushModalAsync(new MainPage(environment));
            }
        }

        protected override void OnAppearing()
        {
            // Example: an offline start gives ErrorType 0 and the generic text, a server exception
            // gives -1 and its own message, and a 404 (type 2) also gets the generic text.
            if (ServerIssue)
            {
                if (ErrorType == -1)
                {
                    Application.Current.MainPage.DisplayAlert("LordaTra ERP", ErrorMsg, "OK");
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("LordaTra ERP", "Cannot connect to network", "OK");
                }
                
                // Cleared so the alert shows only once, not on every later appearance.
                ServerIssue = false;
            }

            base.OnAppearing();
        }

        /// <summary>
        /// A null or empty answer, from Cancel or an empty Ok, does nothing; errors are shown
        /// immediately instead of through OnAppearing.
        /// </summary>
        private async void AskServer()
        {
                string url = await ServerDialog(Navigation);

                if (url != null && url != "") //If it does have a url
                {
                    List<Environment> environments = svc.GetServerEnvironment(url);
                    // The service only produces errType 1, 2 or -1 for failures and 0 for real
                    // entries.
                    if (environments[0].errType == 1)
                    {
                        await DisplayAlert("LordaTra ERP", "Cannot connect to network", "OK");
                        // Clearing ServerIssue keeps a later OnAppearing from showing an older
                        // constructor error on top of this alert.
                        ServerIssue = false;
                    }
                    else if (environments[0].errType == 2)
                    {
                        await DisplayAlert("LordaTra ERP", "Invalid URL", "OK");
                        ServerIssue = false;
                    }

                    else if (environments[0].errType == -1)
                    {
                        await DisplayAlert("LordaTra ERP", environments[0].Description, "OK");
                        ServerIssue = false;
                    }
                    else if (environments.Count > 1) BindingContext = environments; //Show environment list if more than one value
                    else
                    {
                        GoDirect(environments[0]); //Go direct if only one value in environment list
                    }
                }
        }

        /// <summary>
        /// Returns before the user answers; the task completes only when Ok or Cancel is tapped,
        /// after the modal page has been popped.
        /// </summary>
        public static Task<string> ServerDialog(INavigation navigation)
        {
            var tcs = new TaskCompletionSource<string>();
            // Set by the first tap on Ok or Cancel; a second tap before the modal is gone does
            // nothing.
            bool answered = false;

            var titlelbl = new Label
            {
                Text = "Mobile ERP",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };

            var inputlbl = new Label
            {
                Text = "Enter server:",
                TextColor = Color.White
            };

            // Prefilled with the saved server so the prompt starts from the last answer; the text
            // is black on iOS and white elsewhere.
            var txtInput = new Entry
            {
                Text = Settings.LastUsedServer,
                TextColor = Device.RuntimePlatform == Device.iOS ? Color.Black : Color.White,
                WidthRequest = 300
            };

            var OkButton = new Button
            {
                Text = "Ok",
                WidthRequest = 100,
                BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8)
            };
            // The modal is popped before SetResult, so code awaiting the task resumes after the
            // dialog is gone and can alert or push on the page beneath.
            OkButton.Clicked += async (s, e) =>
            {
                if (answered) return;
                answered = true;
                var result = txtInput.Text;
                // close the modal
                await navigation.PopModalAsync();
                // return the value by completing the tasks
                tcs.SetResult(result);
                // Stored only on Ok, so Cancel keeps the previous server.
                Settings.LastUsedServer = result;
            };

            var CancelButton = new Button
            {
                Text = "Cancel",
                WidthRequest = 100,
                BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8)
            };
            // Completes with null, which AskServer treats as no answer.
            CancelButton.Clicked += async (s, e) =>
            {
                if (answered) return;
                answered = true;
                // close the modal
                await navigation.PopModalAsync();
                // return the string
                tcs.SetResult(null);
            };

            var ButtonLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = {
                            OkButton,
                            CancelButton
                        }
            };
            var MainLayout = new StackLayout
            {
                Padding = new Thickness(0, 40, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { titlelbl,
                        inputlbl,
                        txtInput,
                        ButtonLayout
                }
            };

            var inputDialog = new ContentPage
            {
                Content = MainLayout,
                BackgroundColor = Color.MidnightBlue
            };

            // show the modal page
            navigation.PushModalAsync(inputDialog);

            txtInput.Focus();

            // return the future value of the task completion for the result string
            return tcs.Task;
        }
    }

}
