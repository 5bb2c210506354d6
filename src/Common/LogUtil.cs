using System;
using System.IO;

namespace Gv_lcd_fw_update.Common
{
    /// <summary>
    /// Appends time-stamped lines to Gv_lcd_fw_update.log beside the executable. Called from catch
    /// blocks and from several threads, so it serialises writers and never throws.
    /// </summary>
    public class LogUtil
    {
        private static readonly object _lock = new object();

        public static void Error(string sTag, string sMessage)
        {
            Write("ERROR", sTag, sMessage);
        }

        public static void Info(string sTag, string sMessage)
        {
            Write("INFO", sTag, sMessage);
        }

        private static void Write(string sLevel, string sTag, string sMessage)
        {
            try
            {
                string sLine = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{sLevel}] {sTag}: {sMessage}{Environment.NewLine}";
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Gv_lcd_fw_update.log"), sLine);
                }
            }
            catch
            {
                // Logging must never break the caller.
            }
        }
    }
}
