/*
 * Checks the shipped config database and the card query that the flashing path relies on. Every
 * flashing setting must parse as an integer, and the configured firmware sizes must match the
 * bundled files. A missing table must read as an empty string. The stubbed card list must report
 * the configured SSID.
 */
using Gv_lcd_fw_update.CommonUtil;
using Gv_lcd_fw_update.Invoke;
using Gv_lcd_fw_update.Models.GvDisplay;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace Gv_lcd_fw_update.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ConfigDb_HoldsEverySettingFlashingParses()
        {
            JObject info = StubDevice.ConfigInfo();

            Assert.False(string.IsNullOrEmpty(info["FW_Ver"].ToString()));
            Assert.False(string.IsNullOrEmpty(info["FW_File"].ToString()));
            foreach (string key in new[] { "IAP_CODE_SIZE", "IAP_ADDRESS", "IAP_ADDRESS_A1", "IAP_ADDRESS_A2", "IAP_ADDRESS_B1",
                "AP_ADDRESS", "AP_ADDRESS_A1", "AP_ADDRESS_A2", "AP_ADDRESS_B1", "AP_DataSize", "I2C_Speed" })
            {
                // A missing key or a non-integer value throws here and fails the test.
                int.Parse(info[key].ToString());
            }
            // The detector tells A1 from A2/B1 by the address that answers.
            Assert.NotEqual(info["AP_ADDRESS_A1"].ToString(), info["AP_ADDRESS_A2"].ToString());
            // Flashing refuses an image whose size differs from the configured one.
            Assert.Equal(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AP1")).Length, long.Parse(info["FW_FileSize_A1"].ToString()));
            Assert.Equal(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AP2")).Length, long.Parse(info["FW_FileSize_A2"].ToString()));
            Assert.Equal(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "M252_LCD_AP.bin")).Length, long.Parse(info["FW_FileSize_B1"].ToString()));
        }

        [Fact]
        public void ReadInfo_MissingTable_GivesEmpty()
        {
            // The database file is named "config", with no extension, in the output folder.
            Assert.True(SqliteUtil.ConnectToDatabase(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config"), out SQLiteConnection connection));
            Assert.Equal("", SqliteUtil.ReadInfo(connection, "no_such_table", "info"));
            SqliteUtil.CloseDatabase(connection);
        }

        [Fact]
        public void CardCheck_ReportsTheSsidAsFlashingCompares()
        {
            // ToUpper makes the comparison independent of the case stored in the configuration.
            string modelSsid = StubDevice.ConfigInfo()["Model_SSID"].ToString().ToUpper();
            StubDevice.Reset();
            // This is set after Reset, because Reset clears this variable.
            Environment.SetEnvironmentVariable("GVDISP_STUB_SSID", modelSsid);

            GVDISP_VGA_INFO vgaInfo = new GVDISP_VGA_INFO();
            vgaInfo.Alloc();
            Assert.Equal(0u, GvDisplayDll.GvGetVgaInfo(ref vgaInfo));

            Assert.Equal(1, vgaInfo.nNumCards);
            // The SSID is compared as four uppercase hex digits, so 0x1a2 becomes 01A2.
            Assert.Equal(modelSsid, vgaInfo.wSSIDs[0].ToString("x").PadLeft(4, '0').ToUpper());
        }
    }
}
