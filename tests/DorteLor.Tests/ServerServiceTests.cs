/*
 * Checks ServerService.GetServerEnvironment against the ErpServer stub, first on the site shipped
 * beside the test assembly and then on an empty temporary site. On that empty site,
 * Environment.xml is at first absent and then written with an environment that has only a name and
 * a description.
 */
using System;
using System.IO;
using ErpServerStub;
using Xunit;

namespace DorteLor.Tests
{
    public class ServerServiceTests
    {
        [Fact]
        public void GetServerEnvironmentListsTheServersEnvironments()
        {
            using var server = new ErpServer(Path.Combine(AppContext.BaseDirectory, "site"));

            var list = new ServerService().GetServerEnvironment(server.Url);

            Assert.Equal(2, list.Count);
            Assert.All(list, e => Assert.Equal(0, e.errType));
            Assert.Equal("Live", list[0].Name);
            Assert.Equal("Production, on the web portal", list[0].Description);
            Assert.Equal("http://127.0.0.1:5080/tcmportal/Live", list[0].Url);
            Assert.Equal("http://127.0.0.1:5080/tcmportal/Test", list[1].Url);
        }

        [Fact]
        public void GetServerEnvironmentReportsMissingAndBrokenLists()
        {
            string site = Directory.CreateTempSubdirectory().FullName;
            using var server = new ErpServer(site);

            var missing = new ServerService().GetServerEnvironment(server.Url);
            // A site without Environment.xml gives one entry with errType 2, not an empty list or
            // an exception.
            Assert.Equal(2, Assert.Single(missing).errType);

            File.WriteAllText(Path.Combine(site, "Environment.xml"),
                "<environments><environment><name>A</name><description>B</description></environment></environments>");
            var broken = Assert.Single(new ServerService().GetServerEnvironment(server.Url));
            // An environment lacking a value element makes parsing fail, and the result is a
            // single entry with errType -1 and the exception message in Description.
            Assert.Equal(-1, broken.errType);
            Assert.Contains("Object reference", broken.Description);
        }
    }
}
