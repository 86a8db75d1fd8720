/*
 * Displays the given printable URL in a web view; Print only sets the web view's Print flag, and
 * Close pops the top modal page.
 */
using System;

using Xamarin.Forms;

namespace DorteLor
{
    public partial class PrintWebView : ContentPage
    {
        public PrintWebView(string printVersionUrl)
        {
            InitializeComponent();
            PrintPage_Webview.Source = printVersionUrl;
        }

        private void Handle_Print(object sender, EventArgs e)
        {
            PrintPage_Webview.Print = true;
        }

        private async void Handle_Close(object sender, EventArgs e)
        {
           await Navigation.PopModalAsync();

        }
    }
}
