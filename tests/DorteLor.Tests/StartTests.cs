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

            Host.Find<ListView>(Host.EnvironmentList).SelectedItem = list[1];

            Assert.IsType<MainPage>(Host.TopModal);
            Assert.Equal(server.Url + "/tcmportal/Test/Mobile/index.html", MainActivity._mainWebview.Url);
        }

        [Theory]
        [InlineData("Live", "true", "/tcmportal/Live/webportal/index.html")]
        [InlineData("Test", "false", "/tcmportal/Test/Mobile/index.html")]
        public void ServerWithOneEnvironmentOpensItDirectly(string environment, string useWebPortal, string page)
        {
            using var server = Host.Serve(environment);
            Host.Start(server.Url);

            Assert.IsType<MainPage>(Host.TopModal);
            Assert.Equal(server.Url, Settings.Environment);
            Assert.Equal(useWebPortal, Settings.UseWebPortal);
            Assert.Equal(server.Url + page, MainActivity._mainWebview.Url);
        }

        [Fact]
        public void FirstStartAsksForTheServer()
        {
            using var server = Host.Serve("Live", "Test");
            Host.Start("");
            Assert.Equal("", Host.Find<Entry>(Host.TopModal).Text);

            Host.AnswerServerDialog(server.Url);

            Assert.Equal(server.Url, Settings.LastUsedServer);
            var list = (List<Environment>)Host.EnvironmentList.BindingContext;
            Assert.Equal(2, list.Count);

            Host.Tap(Host.EnvironmentList, "Change Server");
            Assert.Equal(server.Url, Host.Find<Entry>(Host.TopModal).Text);
            Host.AnswerServerDialog("");
            Assert.Same(list, Host.EnvironmentList.BindingContext);
            Assert.Null(Host.TopModal);

            Host.Tap(Host.EnvironmentList, "Change Server");
            Host.AnswerServerDialog(server.Url + "/missing");
            Assert.Equal(new[] { "Invalid URL" }, Host.Alerts);
            Assert.Same(list, Host.EnvironmentList.BindingContext);
        }
    }
}
