/*
 * Displays the help URL in a web view; Close pops the top modal page, so the view expects to be
 * shown modally.
 */
using System;

using Xamarin.Forms;

namespace DorteLor
{
    public partial class HelpView : ContentPage
    {
        public HelpView(string helpUrl)
        {
            InitializeComponent();
            HelpPage_Webview.Source = helpUrl;
        }

        private async void Handle_Close(object sender, EventArgs e)
        {
           await Navigation.PopModalAsync();

        }
    }
}
