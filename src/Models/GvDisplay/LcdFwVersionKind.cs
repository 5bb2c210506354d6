namespace Gv_lcd_fw_update.Models.GvDisplay
{
    // LCD FW 版本種類。
    // A1 = Holtek A1 firmware，A2 = Holtek A2 firmware，
    // B1 = Nuvoton B1 firmware。
    public enum LcdFwVersionKind
    {
        /// <summary>
        /// Values are not used by the cache file, which stores the names; renaming a member breaks
        /// reading old caches.
        /// </summary>
        Unknown = 0,
        A1 = 1,
        A2 = 2,
        B1 = 3,
    }

    // 讀取 vendor id 時的廠商代號（位於 reply[1]）。
    public static class LcdFwVendorId
    {
        /// <summary>
        /// Codes returned in reply byte 1 of the vendor read.
        /// </summary>
        public const byte Holtek = 0x01;
        public const byte Nuvoton = 0x02;
    }
}
