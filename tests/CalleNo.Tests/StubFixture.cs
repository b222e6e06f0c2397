/*
 * Acts as an xUnit class fixture. It starts a StubServer for the licence "demo-licence" on a
 * loopback port found by FreePort, shares it across one test class, and stops it on Dispose.
 */
using System.Net;
using System.Net.Sockets;
using VelvatroStub;

namespace CalleNo.Tests
{
    /// <summary>
    /// Starts the stand-in service of stubs/ in process, on a free loopback port.
    /// </summary>
    public sealed class StubFixture : IDisposable
    {
        public const string Licence = "demo-licence";

        /// <summary>
        /// The field initializer runs before the constructor body, so the server exists by the time
        /// Start is called.
        /// </summary>
        private readonly StubServer _server = new StubServer(FreePort(), Licence);

        public StubFixture()
        {
            _server.Start();
        }

        public string BaseUrl => _server.BaseUrl;

        public static int FreePort()
        {
            // Port 0 makes the operating system choose a free port. Stopping the probe releases
            // that port for the caller to bind, or to use as an address where nothing listens.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }
}
