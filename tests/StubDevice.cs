/*
 * Controls the stubbed display library through process environment variables, reads back the log
 * of I2C writes it records, and loads the settings from config.db. The variables and the log file
 * are shared by the whole process, so tests that touch the device call Reset first.
 */
using Gv_lcd_fw_update.CommonUtil;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace Gv_lcd_fw_update.Tests
{
    /// <summary>
    /// Sets the display-library stand-in's environment and reads back its write log.
    /// </summary>
    internal static class StubDevice
    {
        public static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "i2c-writes.txt");

        public static void Reset(string device = null, string vendor = null, string fail = null)
        {
            // A null value removes the variable, so options left out of a call do not carry over
            // from an earlier test.
            Environment.SetEnvironmentVariable("GVDISP_STUB_SSID", null);
            Environment.SetEnvironmentVariable("GVDISP_STUB_DEVICE", device);
            Environment.SetEnvironmentVariable("GVDISP_STUB_VENDOR", vendor);
            Environment.SetEnvironmentVariable("GVDISP_STUB_FAIL", fail);
            Environment.SetEnvironmentVariable("GVDISP_STUB_LOG", LogPath);
            // Deleting the log means Writes sees only the writes made after this call.
            File.Delete(LogPath);
        }

        /// <summary>
        /// One entry a GvWriteI2C call: the address, then the bytes sent.
        /// </summary>
        public static List<byte[]> Writes()
        {
            if (!File.Exists(LogPath)) return new List<byte[]>();
            return File.ReadAllLines(LogPath)
                .Select(line => line.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray())
                .ToList();
        }

        /// <summary>
        /// The settings as MainWindow.Flashing reads them from config.db.
        /// </summary>
        public static JObject ConfigInfo()
        {
            Assert.True(SqliteUtil.ConnectToDatabase(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config"), out SQLiteConnection connection));
            string dbInfos = SqliteUtil.ReadInfo(connection, "config", "info");
            SqliteUtil.CloseDatabase(connection);
            // The info column holds JSON whose Info property is itself a JSON string, which is why
            // it is parsed twice.
            return JObject.Parse(JObject.Parse(dbInfos)["Info"].ToString());
        }

        public static byte Setting(string key)
        {
            return (byte)int.Parse(ConfigInfo()[key].ToString());
        }
    }
}
