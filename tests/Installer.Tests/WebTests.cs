/*
 * Tests WebOperations' link check and size lookup, and WebClientEx.SendRequest, against
 * TestHttpServer and against an address where nothing listens.
 */
using C1WebInstallerSpace;
using GrapeCity.Installers.Ultimate.Operations;
using Xunit;

namespace Installer.Tests
{
    public class WebTests
    {
        [Fact]
        public void LinksAreLiveOnlyWhenTheServerAnswers200()
        {
            using (TestHttpServer server = new TestHttpServer())
            {
                // Only a 200 answer counts; a 404 or a refused connection gives false.
                Assert.True(WebOperations.CheckIfLinkLive(server.Url + "installer.msi"));
                Assert.False(WebOperations.CheckIfLinkLive(server.Url + "missing.msi"));
            }
            Assert.False(WebOperations.CheckIfLinkLive(TestHttpServer.UnusedUrl()));
        }

        [Fact]
        public void FileSizeIsTheReportedLengthOrZero()
        {
            using (TestHttpServer server = new TestHttpServer())
            {
                // The size is the length the server reports; a 404 or no server gives 0 instead of
                // an exception.
                Assert.Equal(TestHttpServer.InstallerLength, WebOperations.GetFileSize(server.Url + "installer.msi"));
                Assert.Equal(0, WebOperations.GetFileSize(server.Url + "missing.msi"));
            }
            Assert.Equal(0, WebOperations.GetFileSize(TestHttpServer.UnusedUrl()));
        }

        [Fact]
        public void SendRequestPostsTheFormAndReturnsTheReply()
        {
            using (TestHttpServer server = new TestHttpServer())
            {
                // The "+" of the base64 value survives the echo, which needs SendRequest to encode
                // the form value before posting it.
                Assert.Equal("received installdata=PD94+bWw=", WebClientEx.SendRequest(server.Url + "form", new[] { "installdata=PD94+bWw=" }));
                // Failures come back as text starting with "Exception: " rather than being thrown.
                Assert.StartsWith("Exception: ", WebClientEx.SendRequest(server.Url + "missing", new[] { "installdata=x" }));
            }
            Assert.StartsWith("Exception: ", WebClientEx.SendRequest(TestHttpServer.UnusedUrl(), new[] { "installdata=x" }));
        }
    }
}
