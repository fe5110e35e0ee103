using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SOLNOTEC.Support;
using Stubs;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class AzureB2CTests : IDisposable
    {
        /// <summary>
        /// The server's request threads fill this through log.Enqueue, so it must be a concurrent
        /// queue.
        /// </summary>
        private readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        private WebApplication portal;
        private readonly List<string> raised = new List<string>();

        /// <summary>
        /// The sign-in client checks certificates, so this process trusts the stand-ins' own before
        /// any test makes a TLS connection (the trusted roots are read once), and forgets it at exit.
        /// </summary>
        [ModuleInitializer]
        internal static void trustSignIn()
        {
            // Only the raw certificate, without its private key, goes into the store, and this
            // same object is what is removed at exit.
            var certificate = X509CertificateLoader.LoadCertificate(Servers.Certificate.RawData);
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
            // The clients give a call as little as a second: one round trip to each stand-in first
            // compiles what the first calls of a test would otherwise wait for.
            var portal = SignIn.Start(0, "ann@example.org", "secret", line => { });
            // The result is ignored: the call only makes the first round trip to the portal.
            new SOLNOTECAzureB2C("127.0.0.1:" + Servers.Port(portal), "t", "p", "c", "https://127.0.0.1/", "openid").access();
            portal.StopAsync().Wait();
            var station = Station.Start(0, new[] { "1" }, new[] { "admin:secret" }, line => { });
            new SOLNOTEC.Devices.SOLNOTECDoorBird().checkLogin("127.0.0.1:" + Servers.Port(station), "admin", "secret");
            station.StopAsync().Wait();
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(certificate);
                }
            };
        }

        public AzureB2CTests()
        {
            portal = SignIn.Start(0, "ann@example.org", "secret", log.Enqueue);
        }

        public void Dispose() => portal.StopAsync().Wait();

        /// <summary>
        /// The third Link argument acts as a saved refresh token: "unknown" makes the first grant a
        /// refused refresh_token one. Each call appends to raised, so later calls in one test add
        /// to what earlier ones raised.
        /// </summary>
        private SOLNOTECAzureB2C client(string password, string saved = "")
        {
            var b2c = new SOLNOTECAzureB2C("127.0.0.1:" + Servers.Port(portal), "tenant", "B2C_1_signin", "client-id", "https://127.0.0.1/callback", "openid offline_access");
            b2c.onError = text => raised.Add("error " + text);
            b2c.onInvalidLogin = () => raised.Add("invalidLogin");
            b2c.onToken = token => raised.Add("token");
            b2c.Link("ann@example.org", password, saved);
            return b2c;
        }

        /// <summary>
        /// Only lines written by the token endpoint, such as "token refresh_token granted".
        /// </summary>
        private string[] grants() => log.Where(line => line.StartsWith("token ")).ToArray();

        [Fact]
        public void AccessLogsInOnceAndCachesTheToken()
        {
            var b2c = client("secret");
            string token = b2c.access();
            Assert.NotEmpty(token);
            Assert.Equal("ann@example.org", b2c.claim("sub"));
            Assert.Equal(new[] { "token" }, raised);
            Assert.InRange((b2c.expires - DateTime.UtcNow).TotalSeconds, 3500, 3541);
            // An unchanged log count proves the second access sent no request.
            int requests = log.Count;
            Assert.Equal(token, b2c.access());
            Assert.Equal(requests, log.Count);
        }

        [Fact]
        public void RenewalUsesTheRefreshTokenElseLogsInAgain()
        {
            var b2c = client("secret");
            b2c.access();
            b2c.invalidate();
            Assert.NotEmpty(b2c.access());
            // After invalidate, access renews through the refresh token instead of signing in
            // again.
            Assert.Equal(new[] { "token authorization_code granted", "token refresh_token granted" }, grants());

            b2c = client("secret", "unknown");
            Assert.NotEmpty(b2c.access());
            // Skip(2) drops the first client's two grants. The portal refuses the unknown refresh
            // token, and the client then signs in with the password.
            Assert.Equal(new[] { "token refresh_token refused", "token authorization_code granted" }, grants().Skip(2));
        }

        [Fact]
        public void AnAbsoluteExpiresOnIsCountedFromNow()
        {
            portal.StopAsync().Wait();
            long expiresOn = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
            // This bare token endpoint gives an absolute expires_on and no expires_in. With a
            // saved value, the client goes straight to it.
            portal = Servers.Start(0, log.Enqueue, app => app.MapPost("/tenant/B2C_1_signin/oauth2/v2.0/token",
                () => Results.Text("{\"access_token\":\"opaque\",\"expires_on\":" + expiresOn + "}", "application/json")));
            var b2c = client("secret", "saved");
            Assert.Equal("opaque", b2c.access());
            Assert.InRange((b2c.expires - DateTime.UtcNow).TotalSeconds, 3500, 3541);
        }

        [Fact]
        public void WrongPasswordLocksOutUntilClearRefusal()
        {
            var b2c = client("wrong");
            Assert.Empty(b2c.access());
            Assert.Equal(new[] { "error Username or password rejected", "invalidLogin" }, raised);
            // Once refused, access sends nothing more until clearRefusal is called.
            Assert.True(b2c.isRefused);
            int requests = log.Count;
            Assert.Empty(b2c.access());
            Assert.Equal(requests, log.Count);
            b2c.clearRefusal();
            Assert.Empty(b2c.access());
            Assert.True(log.Count > requests);
        }

        [Fact]
        public void NothingListeningArmsTheBackoff()
        {
            int port = Servers.Port(portal);
            // The port is kept so the restarted portal listens where the client points.
            portal.StopAsync().Wait();
            var b2c = client("secret");
            Assert.Empty(b2c.access());
            Assert.StartsWith("error Login rejected", raised.Single());
            portal = SignIn.Start(port, "ann@example.org", "secret", log.Enqueue);
            Assert.Empty(b2c.access());
            // An empty log after the restart shows that the failed call armed a backoff, and the
            // second access did not even try.
            Assert.Empty(log);
        }

        [Fact]
        public void AccessRefreshRetriesOnlyWhenNothingFinalCameBack()
        {
            using (var http = new SOLNOTECHttp(true, false))
            {
                int port = Servers.Port(portal);
                http.Link("https://127.0.0.1:" + port + "/", 5, "application/json");
                http.getString("/tenant/B2C_1_signin/oauth2/v2.0/authorize", 5);
                Assert.False(SOLNOTECAuth0.accessRefresh(http));
                // form escapes "a&b", so the ampersand stays inside the value. The portal refuses
                // that unknown token with 400, a final answer.
                http.postString("/tenant/B2C_1_signin/oauth2/v2.0/token", SOLNOTECAuth0.form("grant_type", "refresh_token", "refresh_token", "a&b"), null, SOLNOTECAzureB2C.cForm);
                Assert.Equal(400, (int)http.Response.StatusCode);
                Assert.False(SOLNOTECAuth0.accessRefresh(http));
                portal.StopAsync().Wait();
                http.getString("/tenant/B2C_1_signin/oauth2/v2.0/authorize", 5);
                // With nothing listening, no response comes back, and that case alone is worth
                // retrying.
                Assert.True(SOLNOTECAuth0.accessRefresh(http));
            }
        }
    }
}
