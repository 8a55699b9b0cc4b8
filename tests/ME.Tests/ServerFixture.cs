using ME.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Xunit;

// The app keeps static state (ServiceAgent's address, GlobalConstants, Application.Current): no parallel tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ME.Tests
{
    /// <summary>
    /// The stand-in web service, started in-process once for the whole test run on a free port of 127.0.0.1.
    /// ME_SERVICE_URL is set before any BAL call, since ServiceAgent reads it in its static initializer.
    /// </summary>
    public sealed class ServerFixture
    {
        static readonly Lazy<string> Started = new(() =>
        {
            WebApplication app = ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" });
            app.Start();
            string url = app.Urls.First().TrimEnd('/') + "/";
            Environment.SetEnvironmentVariable("ME_SERVICE_URL", url);
            return url;
        });

        /// <summary>The server's address, with a trailing slash.</summary>
        public string Url => Started.Value;

        public ServerFixture() => _ = Started.Value;
    }

    [CollectionDefinition("server")]
    public sealed class ServerCollection : ICollectionFixture<ServerFixture> { }
}
