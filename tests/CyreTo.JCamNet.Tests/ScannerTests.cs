using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ScannerStandIn;
using Xunit;

namespace CyreTo.JCamNet.Tests
{
    /// <summary>Every test that binds the stand-in's fixed ports runs in this one collection.</summary>
    [CollectionDefinition("Scanner stand-in", DisableParallelization = true)]
    public class StandInCollection
    {
    }

    [Collection("Scanner stand-in")]
    public class ScannerTests : IDisposable
    {
        private static readonly IPAddress Base = IPAddress.Parse("127.0.0.10");
        /// <summary>
        /// Field initializers run before the constructor body, so the simulated scanners are
        /// listening when Connect is called.
        /// </summary>
        private readonly StandIn standIn = new StandIn(Base, new short[] { 1, 2 }, IPAddress.Loopback);
        private readonly Scanner scanner;

        public ScannerTests()
        {
            scanner = Scanner.Connect(Base, (short)1);
        }

        public void Dispose()
        {
            // Exceptions from closing the client are ignored so the simulation is still disposed,
            // for instance after a test has sent Exit and stopped scanner 1.
            try { scanner.Dispose(); } catch (Exception) { }
            standIn.Dispose();
        }

        [Fact]
        public void ConnectFillsTheScannersProperties()
        {
            Assert.Equal(IPAddress.Parse("127.0.0.11"), scanner.IPAddress);
            Assert.Equal(1001, scanner.SerialNumber);
            // The simulation's status holds 0x00050012 and 0x0203, which match 5.18 and 2.3 read
            // as major and minor parts.
            Assert.Equal(new Version(5, 18), scanner.ServerVersion);
            Assert.Equal(new Version(2, 3), scanner.FpgaVersion);
            Assert.Equal(1, scanner.CableID);
            Assert.Equal(2, scanner.NumLasers);
            Assert.False(scanner.LaserUpstream);
            // The simulation sends the window in thousandths of an inch, so 5000 and -4000 come
            // back as 5.0 and -4.0.
            Assert.Equal(new[] { 5.0, -5.0, -4.0, 4.0 },
                new[] { scanner.WindowTop, scanner.WindowBottom, scanner.WindowLeft, scanner.WindowRight });
            Assert.Equal(0.0025, scanner.InchesPerPulse);

            using (Scanner byAddress = Scanner.Connect(IPAddress.Parse("127.0.0.12")))
            {
                Assert.Equal(2, byAddress.CableID);
            }
        }

        [Fact]
        public void ConnectToSeveralCablesSkipsOneWithNoScanner()
        {
            Scanner[] scanners = Scanner.Connect(Base, 2, 3);
            Assert.Equal(new short[] { 2 }, scanners.Select(s => s.CableID).ToArray());
            scanners[0].Dispose();
        }

        [Fact]
        public void SetParametersReplacesWhatGetParametersReturns()
        {
            scanner.SetParameters("Width=80\r\nThresh=20\r\n", false);
            Assert.Equal("Width=80\r\nThresh=20\r\n", scanner.GetParameters());
            // The simulation treats send and save alike, replacing its whole parameter text, so
            // either flag value overwrites the earlier lines.
            scanner.SetParameters("Width=90\r\n", true);
            Assert.Equal("Width=90\r\n", scanner.GetParameters());
        }

        [Fact]
        public void SetParametersThrowsTheScannersErrorStrings()
        {
            var error = Assert.Throws<ScannerOperationException>(() => scanner.SetParameters("Width=80\r\nbad\r\nworse\r\n", false));
            Assert.Equal("Line 2: 'bad' is not name=value\nLine 3: 'worse' is not name=value", error.Message);
            Assert.Contains("LaserUpstream=0", scanner.GetParameters());
        }

        [Fact]
        public void StatusValuesComeWithTheirDescriptions()
        {
            uint[] status = scanner.GetStatusValues();
            Assert.Equal(1001u, status[12]);
            Assert.Equal(1u, status[10]);
            Assert.Equal("Serial number", scanner.GetStatusDescription(12));
        }

        [Fact]
        public void SetOrientationIsReadBackAsAnOldCalibrationValue()
        {
            scanner.SetOrientation(1, 0.5, -0.25, 1.5);
            scanner.SetOrientation(1, 0.75, -0.5, 2.5);
            // Orientations are stored newest first, so asking for one value at position 1 returns
            // the second call's numbers; position 0 was never set.
            OldCalibrationValue[] values = scanner.GetOldCalibrationValues(1, 1);
            Assert.Single(values);
            Assert.Equal(new[] { 0.75, -0.5, 2.5 }, new[] { values[0].x, values[0].y, values[0].roll });
            Assert.Equal(DateTime.Now.Date, values[0].date.Date);
            Assert.Empty(scanner.GetOldCalibrationValues(0, 5));

            CultureInfo culture = CultureInfo.CurrentCulture;
            // The round trip is repeated under a culture that writes a decimal comma and orders
            // dates differently; the finally block restores the thread's culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                scanner.SetOrientation(1, 0.5, -0.25, 1.5);
                values = scanner.GetOldCalibrationValues(1, 1);
                Assert.Equal(new[] { 0.5, -0.25, 1.5 }, new[] { values[0].x, values[0].y, values[0].roll });
                Assert.Equal(DateTime.Now.Date, values[0].date.Date);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void OverridesChangeWhatTheScannerMeasures()
        {
            // With a window of -1 to 1 inch, column 0 lies at x = -1000 and column 63 at 1000
            // thousandths, and every column's height, 900 to 1100, falls inside the window of
            // -2000 to 2000.
            scanner.OverrideScanWindow(2, -2, -1, 1);
            scanner.OverrideLaserAutoexposure(0.05, 0.5, 0.2, 800, 10, 50, true);
            scanner.OverrideSyncSettings(0.01, 0.005, 0.05, 1, false, new[] { 0 }, false, true);
            Profile profile = scanner.GetProfile();
            Assert.Equal(-1.0, profile.Min(p => p.X));
            Assert.Equal(1.0, profile.Max(p => p.X));
            Assert.Equal(200, profile.LaserOnTime);
            // A new connection reads the pulse interval that the override set, 0.005 inches per
            // pulse.
            using (Scanner again = Scanner.Connect(Base, (short)1))
            {
                Assert.Equal(0.005, again.InchesPerPulse);
            }
        }

        [Fact]
        public void OverrideArgumentsAreChecked()
        {
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideScanWindow(-2, 2, -1, 1));
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideScanWindow(2, -2, 1, -1));
            // int.MaxValue / 100 inches is over 21 million, too large for an int once given in
            // thousandths.
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideScanWindow(int.MaxValue / 100, -2, -1, 1));
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideScanWindow(2, -2, int.MinValue / 100, 1));
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideLaserAutoexposure(0.5, 0.05, 0.2, 800, 10, 50, true));
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideLaserAutoexposure(0.05, 0.5, 0.6, 800, 10, 50, true));
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideSyncSettings(0.01, 0.05, 0.05, 1, false, new[] { 0 }, false, true));
            // The right edge is still the default 4 inches, so none of the rejected overrides
            // changed the window.
            Assert.Equal(4.0, scanner.GetProfile().Max(p => p.X));
        }

        [Fact]
        public void GetScanReadsTheRequestedLaserAtTheEncoder()
        {
            // Location reports the encoder value just set, since the simulation writes the encoder
            // into each scan.
            scanner.SetEncoder(77);
            RawScan scan = scanner.GetScan();
            Assert.Equal(SimulatedScanner.Columns, scan.NumberOfPoints);
            Assert.Equal(77, scan.Location);
            Assert.Equal(100, scan.LaserOnTime);
            int[] laser0 = scan.Select(p => p.Data).ToArray();
            int[] laser1 = scanner.GetScan(1).Select(p => p.Data).ToArray();
            // At column 0 (x = -4000) laser 0 sees y = 600 and laser 1 sees y = 850, which fall in
            // rows 20 and 19 of 48.
            Assert.NotEqual(laser0, laser1);
        }

        [Fact]
        public void GetImageShowsTheLaserLine()
        {
            ScannerImage image = scanner.GetImage();
            Assert.Equal(SimulatedScanner.Columns, image.Width);
            Assert.Equal(SimulatedScanner.Rows, image.Height);
            // Laser 0 crosses column 0 at row 20; Single also checks that no other row of that
            // column is lit.
            int bright = Enumerable.Range(0, image.Height).Single(y => image.GetPixel(0, y) == 255);
            int dark = bright == 0 ? 1 : 0;
            Assert.Equal(0, image.GetPixel(0, dark));
            Assert.Throws<ArgumentOutOfRangeException>(() => image.GetPixel(image.Width, 0));

            using (Bitmap bitmap = image.GetBitmap())
            {
                Assert.Equal(image.Width, bitmap.Width);
                Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), bitmap.GetPixel(0, bright).ToArgb());
                Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), bitmap.GetPixel(0, dark).ToArgb());
            }

            var packet = new MemoryStream();
            var writer = new BinaryWriter(packet);
            // A hand-built 3 by 2 image: exposure and two zeros, then width and height, then six
            // pixels row by row.
            foreach (int value in new[] { 3, 0, 0, 3, 2 }) writer.Write(value);
            writer.Write(new byte[] { 0, 128, 255, 255, 128, 0 });
            packet.Position = 0;
            using (Bitmap bitmap = new ScannerImage(new BinaryReader(packet)).GetBitmap())
            {
                // Pixel (1, 1) is byte 1 × 3 + 1 = 4, which holds 128 and gives mid grey; (0, 1)
                // is byte 3, holding 255.
                Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
                Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), bitmap.GetPixel(0, 1).ToArgb());
            }
        }

        [Fact]
        public void ImageAndScanRequestsAnswerBoth()
        {
            ScannerImage image;
            RawScan scan;
            // The combined reply carries the image first and the scan after it, both for laser 1.
            scanner.GetLaserImage(1, out image, out scan);
            Assert.Equal(SimulatedScanner.Columns, image.Width);
            Assert.Equal(SimulatedScanner.Columns, scan.NumberOfPoints);
            scanner.GetLaserImage(out image, out scan);
            Assert.Equal(SimulatedScanner.Columns, scan.NumberOfPoints);

            // In the diagnostic calls the first number is the camera exposure, reported by the
            // image, and the second is the laser-on time, reported by the scan.
            Assert.Equal(2000, scanner.GetDiagnosticScan(300, 2000, 1).LaserOnTime);
            scanner.GetDiagnosticImageScan(300, 2000, out image, out scan, 1);
            Assert.Equal(300, image.ExposureTime);
            Assert.Equal(2000, scan.LaserOnTime);
            Assert.Equal(1, scanner.GetProfile(1).LaserIndex);
        }

        [Fact]
        public void ProfilesCarryZFromTheEncoder()
        {
            scanner.SetEncoder(400);
            Profile first = scanner.GetProfile();
            Assert.Equal(400, first.Location);
            Assert.Equal(0.0, first.Z);
            Assert.Equal(SimulatedScanner.Columns, first.Count);

            scanner.BeginGetProfile(1);
            // Each profile takes the next sequence number, so the laser 1 profile follows the
            // laser 0 one by exactly one.
            Profile second = scanner.EndGetProfile();
            Assert.Equal(1, second.LaserIndex);
            Assert.Equal(first.SequenceNumber + 1, second.SequenceNumber);
            // Laser 1's surface is 1250 thousandths plus x / 10, so at column 0, x = -4.0 inches,
            // Y is 1.25 - 0.4 = 0.85.
            Assert.Equal(1.25 + first[0].X / 10, second[0].Y, 9);
        }

        [Fact]
        public void PulseSyncModeQueuesOneProfilePerPulse()
        {
            scanner.EnterPulseSyncMode();
            Assert.True(scanner.SyncMode);
            // A pulse count makes the simulation queue all five profiles at once; entering sync
            // mode reset its sequence, so they are numbered 1 to 5.
            scanner.StartPulseMaster(1000, 5);
            List<Profile> profiles = scanner.GetQueuedProfiles(3);
            profiles.AddRange(scanner.GetQueuedProfiles());
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, profiles.Select(p => p.SequenceNumber).ToArray());
            Assert.All(profiles, p => Assert.Equal((ScanFlags)0, p.Flags & ScanFlags.SequenceError));
            // The five pulses move the encoder from 0 to 5, and 5 × 0.0025 gives 0.0125 inches.
            Assert.Equal(5 * 0.0025, profiles[4].Z, 9);
            scanner.ExitSyncMode();
            Assert.False(scanner.SyncMode);
        }

        [Fact]
        public void RunningPulsesStopAndAlternateExposures()
        {
            scanner.EnterTimedSyncMode();
            scanner.SetAlternatingExposure(true, 100, 300);
            // Without a count the simulation keeps pulsing on its own thread until stopped; the
            // first pause lets several profiles queue.
            scanner.StartPulseMaster(200);
            Thread.Sleep(100);
            scanner.StopPulses();
            Thread.Sleep(100);
            List<Profile> profiles = scanner.GetQueuedProfiles(256);
            Assert.True(profiles.Count >= 2);
            // The sequence restarts at 0 on entering sync mode, so the first pulse takes the first
            // alternating exposure and the second pulse takes the other.
            Assert.Equal(new[] { 100, 300 }, profiles.Take(2).Select(p => p.LaserOnTime).ToArray());
            // At most 256 profiles fit in the queue, so the first read took them all, and an empty
            // second read shows that the pulses stopped.
            Assert.Empty(scanner.GetQueuedProfiles(256));
            scanner.ExitSyncMode();
        }

        [Fact]
        public void AGapInSequenceNumbersIsFlagged()
        {
            scanner.EnterEncoderSyncMode();
            scanner.StartPulseMaster(200, 300);
            List<Profile> profiles = scanner.GetQueuedProfiles(SimulatedScanner.QueueCapacity);
            // 300 pulses into a 256-slot queue drop the oldest 44, so the first profile left is
            // number 300 - 256 + 1 = 45.
            Assert.Equal(300 - SimulatedScanner.QueueCapacity + 1, profiles[0].SequenceNumber);
            Assert.Equal(ScanFlags.SequenceError, profiles[0].Flags & ScanFlags.SequenceError);
            Assert.Equal((ScanFlags)0, profiles[1].Flags & ScanFlags.SequenceError);
            scanner.ExitSyncMode();
        }

        [Fact]
        public void ExitSyncModeDrainsAnUnansweredQueuedRequest()
        {
            scanner.EnterPulseSyncMode();
            scanner.StartPulseMaster(1000, 4);
            scanner.BeginGetQueuedProfiles(10);
            // The four-profile reply to the unanswered request is still on the connection; the
            // next profile and status reads show that exiting sync mode consumed it.
            scanner.ExitSyncMode();
            Assert.Equal(SimulatedScanner.Columns, scanner.GetProfile().Count);
            Assert.Equal(1001u, scanner.GetStatusValues()[12]);
        }

        [Fact]
        public void CallsAreCheckedAgainstSyncMode()
        {
            // Outside sync mode, every call that needs sync mode is refused.
            Assert.Throws<ScannerOperationException>(() => scanner.ExitSyncMode());
            Assert.Throws<ScannerOperationException>(() => scanner.StartPulseMaster(1000, 1));
            Assert.Throws<ScannerOperationException>(() => scanner.StopPulses());
            Assert.Throws<ScannerOperationException>(() => scanner.SetAlternatingExposure(true, 100, 200));
            Assert.Throws<ScannerOperationException>(() => scanner.GetQueuedProfiles());
            Assert.Throws<ScannerOperationException>(() => scanner.BeginGetQueuedProfiles(5));

            // Inside sync mode, single requests and overrides are refused, and out-of-range
            // arguments throw ArgumentException: an interval of 199 is refused where 200 passes,
            // and 512 pulses where 300 pass.
            scanner.EnterEncoderSyncMode();
            Assert.Throws<ScannerOperationException>(() => scanner.GetProfile());
            Assert.Throws<ScannerOperationException>(() => scanner.BeginGetProfile());
            Assert.Throws<ScannerOperationException>(() => scanner.GetScan());
            Assert.Throws<ScannerOperationException>(() => scanner.GetImage());
            Assert.Throws<ScannerOperationException>(() => scanner.SetEncoder(0));
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideScanWindow(2, -2, -1, 1));
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideLaserAutoexposure(0.05, 0.5, 0.2, 800, 10, 50, true));
            Assert.Throws<ScannerOperationException>(() => scanner.OverrideSyncSettings(0.01, 0.005, 0.05, 1, false, new[] { 0 }, false, true));
            Assert.Throws<ArgumentException>(() => scanner.StartPulseMaster(199, 1));
            Assert.Throws<ArgumentException>(() => scanner.StartPulseMaster(1000, 512));
            Assert.Throws<ArgumentException>(() => scanner.SetAlternatingExposure(true, 9, 100));
            Assert.Throws<ArgumentException>(() => scanner.SetAlternatingExposure(true, 100, 650001));
            scanner.ExitSyncMode();
            Assert.Equal(SimulatedScanner.Columns, scanner.GetProfile().Count);
        }

        [Fact]
        public void ExitStopsTheScannerAndDisposeDisconnects()
        {
            Scanner second = Scanner.Connect(Base, (short)2);
            second.Dispose();
            Assert.Throws<ObjectDisposedException>(() => second.GetScan());
            Assert.Equal(1001u, scanner.GetStatusValues()[12]);

            scanner.Exit();
            SimulatedScanner simulated = standIn.Scanners[0];
            // Exit stops the simulated scanner from its connection thread, so the test polls for
            // up to 50 × 20 ms = 1 s.
            for (int i = 0; i < 50 && !simulated.Stopped; i++) Thread.Sleep(20);
            Assert.True(simulated.Stopped);
            // With its listener stopped, cable 1 accepts no connection and the list comes back
            // empty.
            Assert.Empty(Scanner.Connect(Base, new short[] { 1 }));
        }

        [Fact]
        public void ScannerFactoryConnectsProfileProviders()
        {
            // Cable 4 has no scanner and is skipped.
            IProfileProvider[] providers = ScannerFactory.Connect(Base, 1, 2, 4);
            Assert.Equal(new short[] { 1, 2 }, providers.Select(p => p.CableID).ToArray());
            IProfileProvider provider = providers[1];
            provider.SetParameters("Width=70\r\n", false);
            provider.SetEncoder(10);
            provider.EnterPulseSyncMode();
            provider.StartPulseMaster(1000, 3);
            provider.BeginGetQueuedProfiles(10);
            List<Profile> profiles = provider.EndGetQueuedProfiles();
            // SetEncoder(10) sets the starting count, and each of the three pulses advances it by
            // one before its profile is queued.
            Assert.Equal(new[] { 11, 12, 13 }, profiles.Select(p => p.Location).ToArray());
            provider.ExitSyncMode();
            foreach (IProfileProvider p in providers) ((Scanner)p).Dispose();
        }

        [Fact]
        public void PerformanceCountersCountProfilesAndBatches()
        {
            Scanner.InitializePerformanceCounters();
            using (Scanner counted = Scanner.Connect(Base, (short)2))
            using (var profiles = new PerformanceCounter("CyreTo Scan Heads", "Profiles/sec", true))
            using (var batchSize = new PerformanceCounter("CyreTo Scan Heads", "Profile Batch Size", true))
            {
                // The counters are read-only views of a system-wide category, so the test compares
                // raw values against a starting point rather than zero.
                long before = profiles.RawValue;
                counted.GetProfile();
                counted.GetProfile(1);
                Assert.Equal(before + 2, profiles.RawValue);

                counted.EnterPulseSyncMode();
                counted.StartPulseMaster(1000, 3);
                counted.GetQueuedProfiles(10);
                // One batch of three queued profiles sets the batch size to 3 and adds three to
                // the profile count, five in all.
                Assert.Equal(3, batchSize.RawValue);
                Assert.Equal(before + 5, profiles.RawValue);
                counted.ExitSyncMode();
            }
        }
    }
}
