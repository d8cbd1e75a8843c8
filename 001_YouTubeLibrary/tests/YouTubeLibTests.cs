/*
 * Exercises YouTubeLib end to end against the local YouTubeServer, which is started on a free
 * loopback port for each test and reached through the GDATA_SERVER environment variable. The
 * constructor starts the server and writes a 300 KB file of zeros to upload, and Dispose stops the
 * server and deletes the file. Sign-in runs without a browser: SignInQuery requests the OAuth
 * address with redirects off and takes the code from the Location header. Upload blocks on the
 * completion handler and returns the reported error and cancel flag. Tests that need an account
 * without a channel stop the shared server and start another.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using YouTubeServerStandIn;

// The server's address is a process-wide setting (GDATA_SERVER), so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace YouTubeLibrary.Tests
{
    public class YouTubeLibTests : IDisposable
    {
        private const string Callback = "http://localhost/callback";
        private readonly YouTubeServer _server;
        private readonly string _video = Path.GetTempFileName();

        public YouTubeLibTests()
        {
            _server = StartServer("Jane Films");
            File.WriteAllBytes(_video, new byte[300 * 1024]);
        }

        public void Dispose()
        {
            _server.Stop();
            File.Delete(_video);
        }

        private static YouTubeServer StartServer(string channel)
        {
            // Port 0 lets the system choose a free port; the probe is stopped at once so the
            // server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            YouTubeServer server = new YouTubeServer(port, "jane@example.com", channel);
            server.Start();
            // This overwrites the address of any earlier server, so a test that restarts the
            // server reaches the new one.
            Environment.SetEnvironmentVariable("GDATA_SERVER", "http://127.0.0.1:" + port);
            return server;
        }

        /// <summary>
        /// Follows the sign-in address as a browser would and returns the query it comes back with.
        /// </summary>
        private static string SignInQuery(YouTubeLib lib)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(lib.GetOAuthUrl(Callback));
            // Redirects are off, so the server's redirect is returned as is and its Location, the
            // callback address plus "?code=...", can be read instead of being followed to
            // localhost/callback.
            request.AllowAutoRedirect = false;
            using (WebResponse response = request.GetResponse())
            {
                // Uri.Query keeps the leading question mark, as in "?code=Ab3x"; one test trims it
                // to show AuthenticateUser accepts both forms.
                return new Uri(response.Headers["Location"]).Query;
            }
        }

        private static YouTubeLib SignedIn()
        {
            YouTubeLib lib = new YouTubeLib("Tests", "developer-key", "client-id", "client-secret");
            Assert.True(lib.AuthenticateUser(SignInQuery(lib)));
            return lib;
        }

        private static Tuple<Exception, bool> Upload(YouTubeLib lib, Privacy privacy, string file)
        {
            // This is written on the upload's thread before Set, so it is filled in once WaitOne
            // returns true.
            Tuple<Exception, bool> result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            lib.UploadCompletedHandler = (sender, error, cancelled) =>
            {
                result = Tuple.Create(error, cancelled);
                done.Set();
            };
            lib.UploadVideo(file, "My clip", "Music", privacy, "video/mp4");
            // A false WaitOne after 30 seconds fails the test instead of hanging it on an upload
            // that never completes.
            Assert.True(done.WaitOne(30000));
            return result;
        }

        [Fact]
        public void GetOAuthUrl_AsksForACodeSentBackToTheCallback()
        {
            string url = new YouTubeLib("Tests", "developer-key", "client-id", "client-secret").GetOAuthUrl(Callback);

            Assert.StartsWith(Environment.GetEnvironmentVariable("GDATA_SERVER") + "/o/oauth2/auth?client_id=client-id&", url);
            Assert.Contains("redirect_uri=" + Uri.EscapeDataString(Callback), url);
            Assert.Contains("response_type=code&access_type=offline", url);
        }

        [Fact]
        public void AuthenticateUser_WithCallbackQuery_FillsTokens()
        {
            YouTubeLib lib = new YouTubeLib("Tests", "developer-key", "client-id", "client-secret");

            Assert.True(lib.AuthenticateUser(SignInQuery(lib).TrimStart('?')));

            Assert.True(lib.IsAuthenticated);
            Assert.NotEmpty(lib.AccessToken);
            Assert.NotEmpty(lib.RefreshToken);
            // The server answers expires_in 3600, so the expiry should land about an hour from
            // now; the minute on either side absorbs the time the call takes.
            Assert.InRange(lib.TokenExpiry, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
        }

        [Fact]
        public void AuthenticateUser_WithWrongOrUsedCode_Throws()
        {
            YouTubeLib lib = new YouTubeLib("Tests", "developer-key", "client-id", "client-secret");
            string query = SignInQuery(lib);
            Assert.True(lib.AuthenticateUser(query));

            // The first call used up the code, and the server drops a code once it is exchanged. A
            // second exchange, even by another instance, gets a 400 answer, which surfaces as
            // WebException.
            Assert.Throws<WebException>(() => new YouTubeLib("Tests", "k", "c", "s").AuthenticateUser(query));
            Assert.Throws<WebException>(() => lib.AuthenticateUser("?code=wrong"));
        }

        [Fact]
        public void AuthenticateUser_WithExpiredSavedToken_RefreshesIt()
        {
            YouTubeLib saved = SignedIn();

            // This runs once with the stale token and once with none, showing that a past expiry
            // alone triggers a refresh.
            foreach (string accessToken in new[] { saved.AccessToken, String.Empty })
            {
                YouTubeLib lib = new YouTubeLib("Tests", "developer-key", "client-id", "client-secret");
                // An expiry one minute in the past forces a refresh with the saved refresh token,
                // which stays the same afterwards.
                Assert.True(lib.AuthenticateUser(accessToken, saved.RefreshToken, DateTime.Now.AddMinutes(-1)));
                Assert.NotEqual(saved.AccessToken, lib.AccessToken);
                Assert.NotEmpty(lib.AccessToken);
                Assert.Equal(saved.RefreshToken, lib.RefreshToken);
                Assert.Equal("Jane Films", lib.GetUserName());
            }
        }

        [Fact]
        public void AuthenticateUser_WithSavedTokens_KeepsUnexpiredTokenAndNeedsRefreshToken()
        {
            YouTubeLib saved = SignedIn();
            YouTubeLib lib = new YouTubeLib("Tests", "developer-key", "client-id", "client-secret");

            // Without a refresh token the saved pair is refused, even though the access token has
            // not yet expired.
            Assert.False(lib.AuthenticateUser(saved.AccessToken, String.Empty, saved.TokenExpiry));
            Assert.True(lib.AuthenticateUser(saved.AccessToken, saved.RefreshToken, saved.TokenExpiry));
            Assert.Equal(saved.AccessToken, lib.AccessToken);
        }

        [Fact]
        public void ClearAuthentication_SignsOutSoUploadsAreRefused()
        {
            YouTubeLib lib = SignedIn();

            lib.ClearAuthentication();

            Assert.False(lib.IsAuthenticated);
            Assert.Throws<AuthenticationFailedException>(() => lib.UploadVideo(_video, "My clip", "Music", Privacy.Public, "video/mp4"));
        }

        [Fact]
        public void GetUserName_GivesChannelElseEmail()
        {
            Assert.Equal("Jane Films", SignedIn().GetUserName());

            _server.Stop();
            // A null channel makes an account without a channel, so the name falls back to the
            // account's e-mail.
            YouTubeServer noChannel = StartServer(null);
            Assert.Equal("jane@example.com", SignedIn().GetUserName());
            noChannel.Stop();
        }

        [Fact]
        public void IsUnlinkedAccount_OnlyForAnAccountWithoutChannel()
        {
            Assert.False(SignedIn().IsUnlinkedAccount());

            _server.Stop();
            YouTubeServer noChannel = StartServer(null);
            YouTubeLib lib = SignedIn();
            Assert.True(lib.IsUnlinkedAccount());
            Tuple<Exception, bool> result = Upload(lib, Privacy.Public, _video);
            // The server refuses an upload from an account without a channel with 403. That
            // arrives as a WebException rather than as a cancel, and nothing is kept.
            Assert.IsType<WebException>(result.Item1);
            Assert.False(result.Item2);
            Assert.Empty(noChannel.Videos);
            noChannel.Stop();
        }

        [Theory]
        [InlineData(Privacy.Public)]
        [InlineData(Privacy.Private)]
        [InlineData(Privacy.Unlisted)]
        public void UploadVideo_ReachesServerWithPrivacyAndReportsProgress(Privacy privacy)
        {
            YouTubeLib lib = SignedIn();
            double lastProgress = 0;
            // Only the last report is kept; it must be exactly 1.0 once the upload has finished.
            lib.UploadProgressHandler = progress => lastProgress = progress;

            Tuple<Exception, bool> result = Upload(lib, privacy, _video);

            Assert.Null(result.Item1);
            Assert.False(result.Item2);
            Assert.Equal(1.0, lastProgress);
            UploadedVideo video = _server.Videos.Single();
            Assert.Equal(privacy.ToString(), video.Privacy);
            Assert.Equal("My clip", video.Title);
            Assert.Equal("Music", video.Category);
            // The Upload helper passes no developer tags, so this one is added by the library to
            // every upload.
            Assert.Equal(new[] { "GalvavoWindows" }, video.DeveloperTags);
            Assert.Equal("video/mp4", video.ContentType);
            // The server counts the media bytes it received, which must equal the 300 KB written
            // in the constructor.
            Assert.Equal(300 * 1024, video.Bytes);
            Assert.Equal(video.Id, lib.GetVideoId());
        }

        [Fact]
        public void UploadVideo_MissingFile_Throws()
        {
            // A missing file throws synchronously from UploadVideo, so the completion handler
            // never runs.
            Assert.Throws<UploadFailedException>(() => SignedIn().UploadVideo(_video + ".missing", "My clip", "Music", Privacy.Public, "video/mp4"));
        }

        [Fact]
        public void CancelUpload_ReportsCancelledAndLeavesNoVideoId()
        {
            YouTubeLib lib = SignedIn();
            // This cancels at the first progress report, which YouTubeService raises after writing
            // the first 64 KB chunk; the next chunk then sees the cancel and aborts the request.
            lib.UploadProgressHandler = progress => lib.CancelUpload();

            Tuple<Exception, bool> result = Upload(lib, Privacy.Public, _video);

            Assert.Null(result.Item1);
            Assert.True(result.Item2);
            Assert.Throws<GetVideoIdFailedException>(() => lib.GetVideoId());

            // The cancelled body never finished, so after one whole upload the server holds just that one.
            lib.UploadProgressHandler = null;
            Upload(lib, Privacy.Public, _video);
            Assert.Equal(lib.GetVideoId(), _server.Videos.Single().Id);
        }

        [Fact]
        public void VideoAddresses_BeforeAnyUpload_Throw()
        {
            YouTubeLib lib = SignedIn();

            Assert.Throws<GetVideoIdFailedException>(() => lib.GetVideoId());
            Assert.Throws<GetUrlFailedException>(() => lib.GetUploadUrl(false, false, false, false));
            Assert.Throws<GetEmbedCodeFailedException>(() => lib.GetEmbedCode(false, false, false));
        }

        [Fact]
        public void VideoAddresses_AfterUpload_CarryIdAndFlags()
        {
            YouTubeLib lib = SignedIn();
            Upload(lib, Privacy.Public, _video);
            string id = _server.Videos.Single().Id;

            // Only the all-true call switches to the embed form; the other calls keep the watch
            // address, where just the first flag shows, as "&hd=1".
            Assert.Equal("http://www.youtube.com/watch?v=" + id, lib.GetUploadUrl(false, true, true, false));
            Assert.Equal("http://www.youtube.com/watch?v=" + id + "&hd=1", lib.GetUploadUrl(true, false, false, false));
            // An embed loops a single video only when playlist names that same video, so the id
            // appears twice.
            Assert.Equal("http://www.youtube.com/embed/" + id + "?vq=hd1080&autoplay=1&loop=1&playlist=" + id, lib.GetUploadUrl(true, true, true, true));
            Assert.Equal("http://www.youtube.com/embed/" + id + "?vq=hd1080", lib.GetEmbedUrl(true, false, false));
            Assert.Equal("http://www.youtube.com/embed/" + id + "?autoplay=1&loop=1&playlist=" + id, lib.GetEmbedUrl(false, true, true));
            Assert.Equal("http://www.youtube.com/embed/" + id, lib.GetEmbedUrl(false, false, false));
        }

        [Fact]
        public void GetEmbedCode_IsAnIframeOfTheEmbedUrl()
        {
            YouTubeLib lib = SignedIn();
            Upload(lib, Privacy.Public, _video);

            // The size is fixed at 640 by 385, and src is exactly the matching GetEmbedUrl result.
            Assert.Equal("<iframe title=\"YouTube video player\" class=\"youtube-player\" type=\"text/html\" width=\"640\" height=\"385\" src=\""
                + lib.GetEmbedUrl(false, true, false) + "\" frameborder=\"0\" allowFullScreen></iframe>", lib.GetEmbedCode(false, true, false));
        }

        [Fact]
        public void GetCategories_GivesAssignableOnesInTheUiLanguage()
        {
            // The UI culture decides the labels' language; it is restored in finally so later
            // tests on this thread keep their own culture.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                // Only assignable categories come back, in the server's order, so Movies and
                // Trailers are left out; Value holds the term and Key holds the label.
                Assert.Equal(new[] { "Film", "Autos", "Music", "Games", "Education" }, YouTubeLib.GetCategories().Select(category => category.Value));
                Assert.Equal("Gaming", YouTubeLib.GetCategories().Single(category => category.Value == "Games").Key);

                // The server gives German labels only for hl=de-DE, so this shows the UI culture's
                // name reaches the request.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("Spiele", YouTubeLib.GetCategories().Single(category => category.Value == "Games").Key);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void GetCategories_WithNoServer_Throws()
        {
            // With the server stopped the request cannot connect, and the library wraps that
            // failure in GetCategoriesFailedException.
            _server.Stop();

            Assert.Throws<GetCategoriesFailedException>(() => YouTubeLib.GetCategories());
        }
    }
}
