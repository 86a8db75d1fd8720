// Stand-in for Xamarin.Forms.Platform.Android: no native views behind it. Forms.Init sets up the
// real Xamarin.Forms for this host; LoadApplication shows the app's pages by creating the renderers
// registered for their elements, and answers page alerts as a tap on the cancel button.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static readonly object AlertSubscriber = new object();

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Unsubscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("[alert] " + alert.Title + ": " + alert.Message + " (" + alert.Cancel + ")");
                // Every page alert is answered as cancel at once, with no dialog, while
                // Xamarin.Forms on Android shows one and waits for the user.
                alert.SetResult(false);
            });
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// Runs the action at once on the calling thread, while Xamarin.Forms on Android posts
            /// it to the UI thread.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            /// <summary>
            /// Every named font size is 14 in this stub.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            /// <summary>
            /// These throw NotSupportedException in this stub, so Device.StartTimer, Device.OpenUri
            /// and ticker-driven animations fail here.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        public void LoadApplication(Application application)
        {
            application.ModalPushed += (sender, e) => Show(e.Modal);
            Show(application.MainPage);
            foreach (var page in application.NavigationProxy.ModalStack.ToList())
                Show(page);
        }

        /// <summary>Puts the page on screen: each element with a registered renderer gets it.</summary>
        void Show(Page page)
        {
            ShowElement(page);
            page.SendAppearing();
        }

        void ShowElement(Element element)
        {
            if (element is Page shown)
                Console.WriteLine("[page] " + shown.GetType().Name + string.Concat(shown.ToolbarItems.Select(t => " <" + t.Text + ">")));
            else if (element is Label label)
                Console.WriteLine("  " + label.Text);
            else if (element is Entry entry)
                Console.WriteLine("  [" + entry.Text + "]");
            else if (element is Button button)
                Console.WriteLine("  (" + button.Text + ")");
            else if (element is ListView list)
            {
                ShowRows(list);
                list.PropertyChanged += (sender, e) => { if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName) ShowRows(list); };
            }
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                // Only a WebViewRenderer is set up, any other registered renderer is skipped, and
                // no native view is made.
                if (Registrar.Registered.GetHandlerForObject<IRegisterable>(visual, this) is WebViewRenderer renderer)
                    renderer.SetElement(visual);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                ShowElement(child);
        }

        static void ShowRows(ListView list)
        {
            foreach (var item in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var cell = (TextCell)list.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                Console.WriteLine("  * " + cell.Text + " - " + cell.Detail);
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class WebViewRenderer : IRegisterable
    {
        public WebViewRenderer(Context context) { Context = context; }

        protected Context Context { get; }
        public global::Android.Webkit.WebView Control { get; private set; }
        public WebView Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null) oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (WebView)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<WebView>(oldElement, Element));
        }

        protected void SetNativeControl(global::Android.Webkit.WebView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (Control == null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            Load();
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            if (Element.Source is UrlWebViewSource source)
                Control.LoadUrl(source.Url);
        }
    }
}
