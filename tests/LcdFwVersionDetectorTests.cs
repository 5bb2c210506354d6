/*
 * Checks how LcdFwVersionDetector picks the firmware kind and vendor. A device answering at the A1
 * AP address means A1 and Holtek, while one at the A2 address is classed by its vendor byte. Each
 * result is written to a cache file in the temp folder. When no device answers, Detect falls back
 * to that file, but an unrecognised vendor fails without it.
 */
using Gv_lcd_fw_update.Api;
using Gv_lcd_fw_update.Models.GvDisplay;
using System.IO;
using Xunit;

namespace Gv_lcd_fw_update.Tests
{
    public class LcdFwVersionDetectorTests
    {
        /// <summary>
        /// This is the cache path the detector reads and writes; tests delete it or write it to set
        /// up the starting state.
        /// </summary>
        private static readonly string TempFile = Path.Combine(Path.GetTempPath(), "GvLcdFwUpdate", "version.txt");
        /// <summary>
        /// Both addresses come from config.db, so the tests follow whatever the shipped
        /// configuration holds.
        /// </summary>
        private readonly byte _apA1 = StubDevice.Setting("AP_ADDRESS_A1");
        private readonly byte _apA2 = StubDevice.Setting("AP_ADDRESS_A2");

        private bool Detect(out LcdFwVersionKind kind, out string vendor)
        {
            return LcdFwVersionDetector.Detect(_apA1, _apA2, 100, 256, out kind, out vendor);
        }

        private static void WriteTemp(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(TempFile));
            File.WriteAllText(TempFile, text);
        }

        [Fact]
        public void Detect_DeviceAtA1Address_IsHoltekA1AndCached()
        {
            File.Delete(TempFile);
            StubDevice.Reset(device: _apA1.ToString("X2"));

            Assert.True(Detect(out LcdFwVersionKind kind, out string vendor));
            Assert.Equal(LcdFwVersionKind.A1, kind);
            Assert.Equal("Holtek", vendor);
            // The cache stores lines as Key=Value, the same form WriteTemp writes.
            Assert.Contains("FWVersion=A1", File.ReadAllText(TempFile));
        }

        [Theory]
        [InlineData("01", LcdFwVersionKind.A2, "Holtek")]
        [InlineData("02", LcdFwVersionKind.B1, "Nuvoton")]
        public void Detect_VendorAtA2Address_MapsAndCaches(string vendorId, LcdFwVersionKind expected, string expectedVendor)
        {
            File.Delete(TempFile);
            StubDevice.Reset(device: _apA2.ToString("X2"), vendor: vendorId);

            Assert.True(Detect(out LcdFwVersionKind kind, out string vendor));
            Assert.Equal(expected, kind);
            Assert.Equal(expectedVendor, vendor);
            Assert.True(LcdFwVersionDetector.TryLoadFromTemp(out LcdFwVersionKind cached, out _));
            Assert.Equal(expected, cached);
        }

        [Fact]
        public void Detect_UnknownVendor_FailsWithoutUsingCache()
        {
            WriteTemp("Vendor=Holtek\r\nFWVersion=A2\r\n");
            StubDevice.Reset(device: _apA2.ToString("X2"), vendor: "05");

            // The cache says A2 here, so an Unknown result shows it was not consulted.
            Assert.False(Detect(out LcdFwVersionKind kind, out _));
            Assert.Equal(LcdFwVersionKind.Unknown, kind);
        }

        [Fact]
        public void Detect_NoDevice_FallsBackToCacheOnly()
        {
            WriteTemp("Vendor=Nuvoton\r\nFWVersion=B1\r\n");
            // A zero vendor byte counts as no answer.
            StubDevice.Reset(device: _apA2.ToString("X2"), vendor: "00");
            Assert.True(Detect(out LcdFwVersionKind kind, out string vendor));
            Assert.Equal(LcdFwVersionKind.B1, kind);
            Assert.Equal("Nuvoton", vendor);

            // With no device set, nothing answers at either address and the cache decides; once
            // the cache is deleted, Detect fails.
            StubDevice.Reset();
            Assert.True(Detect(out kind, out _));
            Assert.Equal(LcdFwVersionKind.B1, kind);

            File.Delete(TempFile);
            Assert.False(Detect(out kind, out _));
        }

        [Fact]
        public void TryLoadFromTemp_Rules()
        {
            // A file without FWVersion is rejected; keys and values match case-insensitively and
            // in any order, and with no Vendor line the vendor comes back as the version text.
            WriteTemp("Vendor=Holtek\n");
            Assert.False(LcdFwVersionDetector.TryLoadFromTemp(out _, out _));

            WriteTemp("fwversion=b1\nVendor=Nuvoton\n");
            Assert.True(LcdFwVersionDetector.TryLoadFromTemp(out LcdFwVersionKind kind, out string vendor));
            Assert.Equal(LcdFwVersionKind.B1, kind);
            Assert.Equal("Nuvoton", vendor);

            WriteTemp("FWVersion=A2\n");
            Assert.True(LcdFwVersionDetector.TryLoadFromTemp(out kind, out vendor));
            Assert.Equal("A2", vendor);
        }
    }
}
