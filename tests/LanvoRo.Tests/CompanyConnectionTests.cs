/*
 * Tests CommandsRepository.AuthenticateAsync against a separate EvravanApi.exe process and
 * ConnectToGalbemex.ConnectGalbemexADK against throwaway folders. Through IClassFixture, xunit
 * builds one ApiStandIn before the first test of the class, hands the same instance to every
 * test's constructor and disposes it after the last test, so all three authentication tests talk
 * to one running process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LanvoRo.Repositories;
using LanvoRo.Utils;
using ObveBex.Models;
using Xunit;

namespace LanvoRo.Tests
{
    // Starts the Evravan API stand-in on a free loopback port, accepting one token.
    public sealed class ApiStandIn : IDisposable
    {
        public const string Token = "0123456789abcdef0123";
        readonly Process process;
        public string Url { get; }

        public ApiStandIn()
        {
            var port = CompanyConnectionTests.FreePort();
            process = Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvravanApi.exe"),
                Arguments = "--port " + port + " --token " + Token,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // ReadLine blocks until the process writes a line, or returns null once its output
            // closes, so it runs on a task to bound the wait at 20 seconds.
            var ready = Task.Run(() => process.StandardOutput.ReadLine());
            if (!ready.Wait(20000) || ready.Result == null || !ready.Result.StartsWith("Listening"))
                throw new InvalidOperationException("The API stand-in did not start");
            Url = "http://127.0.0.1:" + port + "/api/authenticate";
        }

        public void Dispose()
        {
            // Kill followed by a wait of at most 5 seconds lets the process end before its handle
            // is released.
            process.Kill();
            process.WaitForExit(5000);
            process.Dispose();
        }
    }

    public class CompanyConnectionTests : IClassFixture<ApiStandIn>
    {
        readonly ApiStandIn api;

        public CompanyConnectionTests(ApiStandIn api) { this.api = api; }

        /// <summary>
        /// Binding port 0 makes the system pick an unused loopback port; the listener is stopped
        /// again before returning, so the port is free only as of that moment.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static Task<bool> Authenticate(string url, string token)
        {
            return new CommandsRepository().AuthenticateAsync(new Company { ApiUrl = url, ApiToken = token });
        }

        [Fact]
        public async Task Authenticate_AcceptedToken_True()
        {
            Assert.True(await Authenticate(api.Url, ApiStandIn.Token));
        }

        [Fact]
        public async Task Authenticate_RefusedToken_False()
        {
            Assert.False(await Authenticate(api.Url, "fedcba9876543210xxxx"));
        }

        [Fact]
        public async Task Authenticate_NoServer_False()
        {
            // Nothing listens on a port that was just released, so the connection is refused; the
            // test needs AuthenticateAsync to return false there, since an exception would fail
            // the test at the await.
            Assert.False(await Authenticate("http://127.0.0.1:" + FreePort() + "/", ApiStandIn.Token));
        }

        [Fact]
        public void ConnectGalbemexADK_ExistingFolders_True()
        {
            // The "N" format gives a GUID as 32 hex digits without hyphens, so the folder name is
            // unique; the company folder is nested inside it so one recursive Delete removes both.
            var common = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var company = Directory.CreateDirectory(Path.Combine(common, "Foretag")).FullName;
            try
            {
                Assert.True(ConnectToGalbemex.ConnectGalbemexADK(common, company, "user", "pw"));
            }
            finally
            {
                Directory.Delete(common, true);
            }
        }
    }
}
