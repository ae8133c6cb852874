/*
 * Starts a local update server on a free loopback port that serves a temporary JSON file, and
 * points Package.UpdateAddress at it. The tests then check that UpdateRemoteProductsAsync fills
 * the suite's remote products from the suite and firmware entries, picked by name. A missing path
 * must throw BoardUpdateException. Dispose stops the server, puts the saved address back and
 * deletes the file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DradeTra.Model;
using DradeTra.Model.Entities;
using QuateDex.Stubs.UpdateServer;
using Xunit;

namespace DradeTra.Tests.Model
{
    [Collection("Suite")]
    public sealed class UpdateCheckTests : IDisposable
    {
        private readonly SuiteFixture fixture;
        private readonly UpdateServer server;
        private readonly string document = Path.GetTempFileName();
        /// <summary>
        /// The address is saved on construction, before a test changes it, so Dispose can restore
        /// it.
        /// </summary>
        private readonly string address = Package.UpdateAddress;

        public UpdateCheckTests(SuiteFixture fixture)
        {
            this.fixture = fixture;
            // Binding to port 0 lets the system pick a free port. The listener is stopped so the
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new UpdateServer(port, document);
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
            Package.UpdateAddress = address;
            File.Delete(document);
        }

        /// <summary>
        /// Doubled braces are literal braces for string.Format. {0} is the name and {1} the
        /// version, which also ends the link.
        /// </summary>
        private const string product = "{{\"name\":\"{0}\",\"version\":\"{1}\",\"link\":\"http://127.0.0.1/{1}\",\"updatedAt\":\"2026-11-02T10:00:00\"}}";

        [Fact]
        public async Task CheckFillsSuiteAndFirmwareFromTheServedDocument()
        {
            // The first entry has an unrelated name and must be ignored.
            File.WriteAllText(document, "{\"products\":[" + string.Format(product, "Other", "0") + ","
                + string.Format(product, "Ralberel Glove suite", "2.4.1") + ","
                + string.Format(product, "RalberelGlove Firmware", "183") + "]}");
            Package.UpdateAddress = server.VersionsAddress;
            var products = fixture.Suite.RemoteProducts;

            await fixture.Suite.UpdateRemoteProductsAsync();
            // The result is polled rather than read right after the await.
            await SuiteFixture.Until(() => products.Suite?.Version == "2.4.1");

            Assert.Equal("Ralberel Glove suite", products.Suite.Name);
            Assert.Equal("http://127.0.0.1/2.4.1", products.Suite.Link);
            Assert.Equal(new DateTime(2026, 11, 2, 10, 0, 0), products.Suite.UpdatedAt);
            Assert.Equal("183", products.Firmware.Version);

            // The second document has no firmware entry, so Firmware turns null instead of keeping
            // the earlier value.
            File.WriteAllText(document, "{\"products\":[" + string.Format(product, "Ralberel Glove suite", "2.5") + "]}");
            await fixture.Suite.UpdateRemoteProductsAsync();
            await SuiteFixture.Until(() => products.Suite?.Version == "2.5");
            Assert.Null(products.Firmware);
        }

        [Fact]
        public async Task NotFoundGivesBoardUpdateException()
        {
            // An address under the server with no such document must surface as
            // BoardUpdateException.
            Package.UpdateAddress = server.VersionsAddress + "/missing";
            await Assert.ThrowsAsync<BoardUpdateException>(() => fixture.Suite.UpdateRemoteProductsAsync());
        }
    }
}
