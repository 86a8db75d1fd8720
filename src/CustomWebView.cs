/*
 * Extends the Forms WebView with two bindable properties, a Uri string and a Print flag. The class
 * only stores their values, so any loading or printing depends on whatever observes these
 * properties.
 */
using System;
using Xamarin.Forms;
using System.IO;

namespace DorteLor
{
    public class CustomWebView : WebView
    {
        /// <summary>
        /// Backing store for Uri; it defaults to null and has no validation or change callback.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
           propertyName: "Uri",
           returnType: typeof(string),
           declaringType: typeof(CustomWebView),
           defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        //https://stackoverflow.com/questions/34537340/xamarin-forms-saving-webview-content-which-has-bootstrap-dynamic-content-in-pdf
        //WebView has no way for printing, this is added here
        public static readonly BindableProperty PrintProperty = BindableProperty.Create(
            propertyName: "Print",
            returnType: typeof(bool),
            declaringType: typeof(CustomWebView),
            defaultValue: default(bool));

        /// <summary>
        /// Defaults to false, and the setter only stores the value through PrintProperty.
        /// </summary>
        public bool Print
        {
            get { return (bool)GetValue(PrintProperty); }
            set { SetValue(PrintProperty, value); }
        }
    }
}
