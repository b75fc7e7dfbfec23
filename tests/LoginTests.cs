/*
 * Integration tests run a Manager's OAuth2 login against two locally started server processes,
 * which xUnit's class fixture creates once and shares across every test in LoginTests. Each test
 * builds its own Manager aimed at one server, calls GetAccessToken and checks the returned status
 * and token. The cache test depends on the 3-second token lifetime configured for port 8010. A
 * last test checks that AES text encryption round-trips.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using OAuth2Lib;
using SipUploader.Util;
using Xunit;

namespace SipUploader.Tests
{
    // Starts the stand-in OAuth2 server (stubs/OAuthServer) with a token lifetime of 3 seconds on port
    // 8010, and a second one on port 8011 whose redirect after the confirm goes to a port where nothing
    // listens.
    public class StandInServer : IDisposable
    {
        public const string Url = "http://127.0.0.1:8010";
        private readonly Process m_process = Start("Port=8010 ExpiresIn=3");
        private readonly Process m_noRedirect = Start("Port=8011 RedirectUri=http://127.0.0.1:8081/");

        private static Process Start(string args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OAuthServer.exe");
            // Under Mono the executable runs through the mono launcher, with its quoted path
            // passed ahead of the server arguments.
            var onMono = Type.GetType("Mono.Runtime") != null;
            var process = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, onMono ? $"\"{exe}\" {args}" : args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server prints its first output line, so no test starts before the
            // process has written it.
            process.StandardOutput.ReadLine();
            // The rest of the redirected output is drained without being awaited, so a full output
            // pipe cannot stall the server.
            process.StandardOutput.ReadToEndAsync();
            return process;
        }

        public void Dispose()
        {
            // Both processes are killed and disposed when the fixture is torn down after the
            // class's tests.
            foreach (var process in new[] { m_process, m_noRedirect })
            {
                process.Kill();
                process.Dispose();
            }
        }
    }

    public class LoginTests : IClassFixture<StandInServer>
    {
        private static Manager NewManager(bool useCache, string url = StandInServer.Url)
        {
            return new Manager
            {
                OAuthHost = new Uri(url).Authority,
                OAuthSvrUrl = url,
                ClientId = "sipuploader",
                SecretId = "sipuploader-secret",
                UseCache = useCache
            };
        }

        [Fact]
        public async Task LoginReturnsToken()
        {
            var (stat, token) = await NewManager(false).GetAccessToken("user1", "pass1");
            Assert.Equal(Manager.AuthResultStat.Ok, stat);
            // The token must be exactly 32 lowercase hexadecimal characters.
            Assert.Matches("^[0-9a-f]{32}$", token);
        }

        [Fact]
        public async Task LoginWorksAfterALoginWhoseRedirectNeverCame()
        {
            // Port 8011 redirects to a port with no listener, so the login fails; the next login
            // against 8010 must still succeed.
            var (failed, _) = await NewManager(false, "http://127.0.0.1:8011").GetAccessToken("user1", "pass1");
            Assert.Equal(Manager.AuthResultStat.Fail, failed);
            var (stat, token) = await NewManager(false).GetAccessToken("user1", "pass1");
            Assert.Equal(Manager.AuthResultStat.Ok, stat);
            Assert.NotEqual("", token);
        }

        [Fact]
        public async Task WrongPasswordIsUnAuthorized()
        {
            var manager = NewManager(false);
            var (stat, token) = await manager.GetAccessToken("user1", "wrong");
            Assert.Equal(Manager.AuthResultStat.UnAuthorized, stat);
            Assert.Equal("", token);
            Assert.Contains("didn't match", manager.ErrorMessage);
        }

        [Fact]
        public async Task CachedTokenIsReusedUntilItExpires()
        {
            var manager = NewManager(true);
            var (_, first) = await manager.GetAccessToken("user1", "pass1");
            // Other credentials on the same caching Manager are refused, yet the next call still
            // returns the first token.
            var (other, _) = await manager.GetAccessToken("yamada", "wrong");
            Assert.Equal(Manager.AuthResultStat.UnAuthorized, other);
            var (stat, cached) = await manager.GetAccessToken("user1", "pass1");
            Assert.Equal(Manager.AuthResultStat.Ok, stat);
            Assert.Equal(first, cached);
            // Waiting 3000 ms spans the 3-second lifetime, so the next token must differ from the
            // first.
            await Task.Delay(3000);
            var (_, renewed) = await manager.GetAccessToken("user1", "pass1");
            Assert.NotEqual("", renewed);
            Assert.NotEqual(first, renewed);
        }

        [Fact]
        public void PasswordRoundTripsThroughAes()
        {
            // Non-ASCII input checks that the text encoding survives the round trip.
            var encrypted = AesEnCrypter.AesEnCryptText("パスワード123");
            Assert.NotEqual("パスワード123", encrypted);
            Assert.Equal("パスワード123", AesEnCrypter.AesDeCryptText(encrypted));
        }
    }
}
