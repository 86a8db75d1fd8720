/*
 * Drives MainActivity through Host from launch to the environment list or a web page. Each test
 * serves the shipped site with chosen environments and starts the activity with a saved server. It
 * then reads the list page's bound List<Environment>, selects a row or answers the server dialog,
 * and checks the top modal page, Settings and the web view. Host.PageLoaded runs posted UI work
 * until the first page's startup script has run, so web view checks come after it.
 */
using System.Collections.Generic;
using DorteLor.Droid;
using Xamarin.Forms;
using Xunit;

namespace DorteLor.Tests
{
    public class StartTests
    {
        [Fact]
        public void ServerWithTwoEnvironmentsShowsTheListAndOpensTheChosenOne()
        {
            using var server = Host.Serve("Live", "Test");
            Host.Start(server.Url);

            var list = (List<Environment>)Host.EnvironmentList.BindingContext;
            Assert.Equal(new[] { "Live", "Test" }, list.ConvertAll(e => e.Name));
            Assert.Null(Host.TopModal);

            // Setting SelectedItem stands in for a tap on a row, and choosing Test must push
            // MainPage as a modal.
            Host.Find<ListView>(Host.EnvironmentList).SelectedItem = list[1];

            Assert.IsType<MainPage>(Host.TopModal);
            Host.PageLoaded();
            Assert.Equal(server.Url + "/tcmportal/Test/Mobile/index.html", MainActivity._mainWebview.Url);
        }

        [Fact]
        public void EnvironmentWhoseServerIsDownOpensThePageNotAvailable()
        {
            string down;
            // Serving a site and then disposing it yields a URL whose port no longer answers, and
            // the Live entry is pointed there before it is chosen.
            using (var stopped = Host.Serve()) down = stopped.Url;
            using var server = Host.Serve("Live", "Test");
            var activity = Host.Start(server.Url);
            var list = (List<Environment>)Host.EnvironmentList.BindingContext;
            list[0].Url = down + "/tcmportal/Live";

            Host.Find<ListView>(Host.EnvironmentList).SelectedItem = list[0];

            Host.PageLoaded();
            // The unreachable page leaves UseWebPortal as "false" and the web view on the
            // not-available title, and back then closes the modal and returns to the list.
            Assert.Equal(("false", "Webpage not available"), (Settings.UseWebPortal, MainActivity._mainWebview.Title));
            activity.OnBackPressed();
            Assert.Null(Host.TopModal);
        }

        [Fact]
        public void LeavingOrGoingBackOnTheListBeforeAnyPage()
        {
            using var server = Host.Serve("Live", "Test");
            var activity = Host.Start(server.Url);

            // Stop comes while _mainWebview is still null from Start, so it runs before any page
            // exists, and back on the list then finishes the activity.
            activity.Stop();
            activity.OnBackPressed();

            Assert.True(activity.IsFinishing);
        }

        [Theory]
        [InlineData("Live", "true", "/tcmportal/Live/WebPortal/index.html")]
        [InlineData("Test", "false", "/tcmportal/Test/Mobile/index.html")]
        public void ServerWithOneEnvironmentOpensItDirectly(string environment, string useWebPortal, string page)
        {
            using var server = Host.Serve(environment);
            Host.Start(server.Url);

            // With a single environment no list is shown: MainPage is pushed at once,
            // Settings.Environment holds the server URL, and UseWebPortal is "true" for Live and
            // "false" for Test.
            Assert.IsType<MainPage>(Host.TopModal);
            Host.PageLoaded();
            Assert.Equal(server.Url, Settings.Environment);
            Assert.Equal(useWebPortal, Settings.UseWebPortal);
            Assert.Equal(server.Url + page, MainActivity._mainWebview.Url);
        }

        [Fact]
        public void FirstStartAsksForTheServer()
        {
            using var server = Host.Serve("Live", "Test");
            Host.Start("");
            var dialog = Host.TopModal;
            Assert.Equal("", Host.Find<Entry>(dialog).Text);

            Host.AnswerServerDialog(server.Url);
            // A second tap on Ok; anything it posts to the UI thread runs here.
            Host.Tap(Host.Find<Button>(dialog));
            Host.Until(() => true);

            Assert.Equal(server.Url, Settings.LastUsedServer);
            var list = (List<Environment>)Host.EnvironmentList.BindingContext;
            Assert.Equal(2, list.Count);

            Host.Tap(Host.EnvironmentList, "Change Server");
            Assert.Equal(server.Url, Host.Find<Entry>(Host.TopModal).Text);
            // An empty answer closes the dialog and keeps the same list object, with no reload.
            Host.AnswerServerDialog("");
            Assert.Same(list, Host.EnvironmentList.BindingContext);
            Assert.Null(Host.TopModal);

            Host.Tap(Host.EnvironmentList, "Change Server");
            // A URL serving no environment list raises exactly one "Invalid URL" alert, caught by
            // Host's MessagingCenter subscription, and the list stays as it was.
            Host.AnswerServerDialog(server.Url + "/missing");
            Assert.Equal(new[] { "Invalid URL" }, Host.Alerts);
            Assert.Same(list, Host.EnvironmentList.BindingContext);
        }
    }
}
