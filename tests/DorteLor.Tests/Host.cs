using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using DorteLor.Droid;
using ErpServerStub;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorteLor.Tests
{
    /// <summary>
    /// Plays Android and the user for the app's tests: starts MainActivity as the host does,
    /// against a server replacement, and finds and taps what is on screen.
    /// </summary>
    static class Host
    {
        public static readonly List<string> Alerts = new List<string>();

        /// <summary>
        /// The device's one UI thread: what the app posts to it (await continuations, WebClient
        /// events, errors of async void methods) runs when a test waits in Until.
        /// </summary>
        sealed class UiThread : SynchronizationContext
        {
            public readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> Posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue((d, state));
        }

        static readonly UiThread Ui = new UiThread();

        /// <summary>Runs what was posted to the UI thread until the condition holds.</summary>
        public static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                while (Ui.Posted.TryDequeue(out var posted)) posted.Callback(posted.State);
                if (condition()) return;
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        /// <summary>Waits until the main page's web view has loaded its first page.</summary>
        public static void PageLoaded() => Until(() => MainActivity._mainWebview.Scripts.Contains("localStorage.getItem('StartupSetting')"));

        [ModuleInitializer]
        internal static void KeepFilesInTemp()
        {
            string root = Directory.CreateTempSubdirectory("dortelor-tests").FullName;
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            System.Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Path.Combine(root, "sdcard"));
        }

        /// <summary>The shipped site on a free port, listing only the named environments.</summary>
        public static ErpServer Serve(params string[] environments)
        {
            string site = Directory.CreateTempSubdirectory().FullName;
            string shipped = Path.Combine(AppContext.BaseDirectory, "site");
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(site, Path.GetRelativePath(shipped, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var server = new ErpServer(site);
            var list = XDocument.Load(Path.Combine(site, "Environment.xml"));
            list.Descendants("environment").Where(e => !environments.Contains(e.Element("name").Value)).Remove();
            foreach (var value in list.Descendants("value"))
                value.Value = value.Value.Replace("http://127.0.0.1:5080", server.Url);
            list.Save(Path.Combine(site, "Environment.xml"));
            return server;
        }

        public static MainActivity Start(string savedServer)
        {
            SynchronizationContext.SetSynchronizationContext(Ui);
            Ui.Posted.Clear();
            // A new process: no page has opened a web view yet.
            MainActivity._mainWebview = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Settings.LastUsedServer = savedServer;
            Alerts.Clear();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) => Alerts.Add(alert.Message));
            var activity = new MainActivity();
            activity.Create(null);
            return activity;
        }

        public static Page TopModal => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

        public static EnvironmentList EnvironmentList => (EnvironmentList)((NavigationPage)Application.Current.MainPage).CurrentPage;

        public static T Find<T>(Element root) where T : Element => Descendants(root).OfType<T>().First();

        static IEnumerable<Element> Descendants(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Descendants));

        public static void Tap(Button button) => ((IButtonController)button).SendClicked();

        public static void Tap(Page page, string toolbarItem) =>
            ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == toolbarItem)).Activate();

        /// <summary>The user types the server into the open server dialog and taps the button.</summary>
        public static void AnswerServerDialog(string server, string button = "Ok")
        {
            Find<Entry>(TopModal).Text = server;
            Tap(Descendants(TopModal).OfType<Button>().Single(b => b.Text == button));
        }
    }
}
