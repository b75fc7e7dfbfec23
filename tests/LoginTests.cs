using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using OAuth2Lib;
using SipUploader.Util;
using Xunit;

namespace SipUploader.Tests
{
    // Starts the stand-in OAuth2 server (stubs/OAuthServer) with a token lifetime of 3 seconds.
    public class StandInServer : IDisposable
    {
        public const string Url = "http://127.0.0.1:8010";
        private readonly Process m_process;

        public StandInServer()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OAuthServer.exe");
            var args = "Port=8010 ExpiresIn=3";
            var onMono = Type.GetType("Mono.Runtime") != null;
            m_process = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, onMono ? $"\"{exe}\" {args}" : args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            m_process.StandardOutput.ReadLine();
            m_process.StandardOutput.ReadToEndAsync();
        }

        public void Dispose()
        {
            m_process.Kill();
            m_process.Dispose();
        }
    }

    public class LoginTests : IClassFixture<StandInServer>
    {
        private static Manager NewManager(bool useCache)
        {
            return new Manager
            {
                OAuthHost = "127.0.0.1:8010",
                OAuthSvrUrl = StandInServer.Url,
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
            Assert.Matches("^[0-9a-f]{32}$", token);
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
            var (stat, cached) = await manager.GetAccessToken("user1", "pass1");
            Assert.Equal(Manager.AuthResultStat.Ok, stat);
            Assert.Equal(first, cached);
            await Task.Delay(3000);
            var (_, renewed) = await manager.GetAccessToken("user1", "pass1");
            Assert.NotEqual("", renewed);
            Assert.NotEqual(first, renewed);
        }

        [Fact]
        public void PasswordRoundTripsThroughAes()
        {
            var encrypted = AesEnCrypter.AesEnCryptText("パスワード123");
            Assert.NotEqual("パスワード123", encrypted);
            Assert.Equal("パスワード123", AesEnCrypter.AesDeCryptText(encrypted));
        }
    }
}
