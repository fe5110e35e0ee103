// Stand-ins for the outside servers the project talks to, serving HTTPS on 127.0.0.1 alone with a
// self-signed certificate made at start (see Station.cs and SignIn.cs). Started by hand as
//   station PORT RELAY,RELAY... NAME:PASSWORD[:norelay]...
//   signin PORT USERNAME PASSWORD
// or in-process by the tests through Station.Start and SignIn.Start (port 0 takes a free one).
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Stubs
{
    public static class Servers
    {
        public static readonly X509Certificate2 Certificate = create();

        public static void Main(string[] args)
        {
            WebApplication app = args[0] == "station"
                ? Station.Start(int.Parse(args[1]), args[2].Split(','), args.Skip(3).ToArray(), Console.WriteLine)
                : SignIn.Start(int.Parse(args[1]), args[2], args[3], Console.WriteLine);
            Console.WriteLine(args[0] + " stand-in listening on " + app.Urls.First());
            app.WaitForShutdown();
        }

        /// <summary>The port a started stand-in listens on.</summary>
        public static int Port(WebApplication app) => new Uri(app.Urls.First()).Port;

        public static WebApplication Start(int port, Action<string> log, Action<WebApplication> map)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(Certificate)));
            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                await next();
                log(context.Request.Method + " " + context.Request.Path + " " + context.Response.StatusCode);
            });
            map(app);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        internal static string base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        internal static string random() => base64Url(RandomNumberGenerator.GetBytes(16));

        private static X509Certificate2 create()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=stand-in " + random(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}
