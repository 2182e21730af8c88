using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ScannerStandIn;
using Xunit;

namespace CyreTo.JCamNet.Tests
{
    /// <summary>
    /// Shares the non-parallel collection with ScannerTests, whose simulated scanners bind the same
    /// discovery port.
    /// </summary>
    [Collection("Scanner stand-in")]
    public class ScannerConfigTests : IDisposable
    {
        private static readonly IPAddress Base = IPAddress.Parse("127.0.0.20");
        private readonly StandIn standIn;

        static ScannerConfigTests()
        {
            // Runs once, before the first test of the class; the address is the one the simulated
            // scanners listen on for discovery.
            Environment.SetEnvironmentVariable("JCAMNET_BROADCAST_ADDRESS", "127.0.0.1");
        }

        public ScannerConfigTests()
        {
            standIn = new StandIn(Base, new short[] { 1, 2 }, IPAddress.Loopback);
        }

        public void Dispose()
        {
            standIn.Dispose();
        }

        [Fact]
        public void FindAllScannersListsEveryScannerThatAnswers()
        {
            List<DiscoveryResponse> found = ScannerConfig.FindAllScanners().OrderBy(r => r.SerialNumber).ToList();
            Assert.Equal(new[] { 1001, 1002 }, found.Select(r => r.SerialNumber).ToArray());
            Assert.Equal(new[] { 1, 2 }, found.Select(r => r.CableId).ToArray());
            Assert.Equal(IPAddress.Parse("127.0.0.22"), found[1].IPAddress);
            // The last two MAC bytes are the serial number: 1002 is 0x03EA.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x5E, 0x00, 0x03, 0xEA }, found[1].MacAddress);
            Assert.Equal(600, found[1].FirmwareVersion);
            Assert.Equal(ScannerIpSetup.Static, found[1].CurrentIpSetup);
        }

        [Fact]
        public void FindAllScannersHandsEachAnswerToTheCallback()
        {
            var serials = new List<int>();
            ScannerConfig.FindAllScanners(response => serials.Add(response.SerialNumber));
            Assert.Equal(new[] { 1001, 1002 }, serials.OrderBy(s => s).ToArray());
        }

        [Fact]
        public void FindScannerByCableIdOrSerialNumber()
        {
            Assert.Equal(1002, ScannerConfig.FindScanner(2).SerialNumber);
            Assert.Equal(1, ScannerConfig.FindScanner(1001).CableId);
            // Neither cable id 5 nor serial 4242 belongs to a simulated scanner, so no answer
            // comes back.
            Assert.Throws<ScannerCommunicationException>(() => ScannerConfig.FindScanner(5));
            Assert.Throws<ScannerCommunicationException>(() => ScannerConfig.FindScanner(4242));
        }

        [Fact]
        public void ConfigPacketsAreSeenInTheNextDiscovery()
        {
            ScannerConfig.SetScannerCableId(1002, 7);
            Assert.Equal(1002, ScannerConfig.FindScanner(7).SerialNumber);

            ScannerConfig.SetScannerCableId(1001, 7);
            // Both scanners now carry cable id 7, and looking it up throws instead of returning
            // one of them.
            Assert.Throws<ScannerCommunicationException>(() => ScannerConfig.FindScanner(7));

            ScannerConfig.ClearScannerCableId(1001);
            Assert.Equal(0, ScannerConfig.FindScanner(1001).CableId);

            ScannerConfig.SetScannerIpAddress(1002, ScannerIpSetup.ByCableId, IPAddress.Parse("127.0.0.40"), IPAddress.Parse("255.255.255.0"));
            DiscoveryResponse byCable = ScannerConfig.FindScanner(1002);
            Assert.Equal(ScannerIpSetup.ByCableId, byCable.CurrentIpSetup);
            // In ByCableId set-up the reported address is the base plus the cable id: 40 + 7 = 47,
            // while BaseIPAddress keeps the configured base.
            Assert.Equal(IPAddress.Parse("127.0.0.47"), byCable.IPAddress);
            Assert.Equal(IPAddress.Parse("127.0.0.40"), byCable.BaseIPAddress);
            Assert.Equal(IPAddress.Parse("255.255.255.0"), standIn.Scanners[1].Netmask);

            // Cable id 7 now picks out only serial 1002, since the cable id of 1001 was cleared.
            ScannerConfig.SetScannerIpAddress(7, ScannerIpSetup.Static, IPAddress.Parse("127.0.0.50"), IPAddress.Parse("255.0.0.0"));
            DiscoveryResponse fixedAddress = ScannerConfig.FindScanner(1002);
            Assert.Equal(IPAddress.Parse("127.0.0.50"), fixedAddress.BaseIPAddress);
        }

        [Fact]
        public void SearchesGoOutFromTheScannerNetworkAddress()
        {
            ScannerConfig.SetScannerNetworkIpAddress(IPAddress.Loopback);
            Assert.Equal(IPAddress.Loopback, ((IPEndPoint)ScannerConfig.BroadcastHelper.Client().LocalEndPoint).Address);
            Assert.Equal(2, ScannerConfig.FindAllScanners().Count);
        }
    }
}
