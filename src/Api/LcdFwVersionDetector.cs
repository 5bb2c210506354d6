/*
 * Identifies which LCD firmware variant a display runs by probing it over I2C, and falls back to a
 * cached result in a temp file when probing fails. Detect first reads at the A1 address with a
 * fixed identify command; if that read fails, it reads a vendor byte at the shared A2/B1 address
 * and maps it to A2 or B1. Each successful I2C identification is written by SaveToTemp to a
 * key=value file, which TryLoadFromTemp parses when both probes fail. Both probes build their
 * request through CreateRegAddr and read through adapter 0 on DDC port 1.
 */
namespace Gv_lcd_fw_update.Api
{
    using System;
    using System.IO;
    using System.Text;
    using Gv_lcd_fw_update.Common;
    using Gv_lcd_fw_update.Invoke;
    using Gv_lcd_fw_update.Models.GvDisplay;

    /// <summary>
    /// LCD FW 版本偵測器。
    /// 透過 I2C 指令或暫存檔判定目前 LCD FW 是 Holtek A1 / A2 / Nuvoton B1。
    /// </summary>
    public static class LcdFwVersionDetector
    {
        /// <summary>
        /// Copied into the start of the 256-byte register buffer by TryDetectA1; the buffer's
        /// remaining bytes stay zero.
        /// </summary>
        private static readonly byte[] A1IdentifyCommand = { 0xD6, 0xCB, 0x55, 0xAC, 0x38, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// The two vendor-read command bytes go into szRegAddr[0] and szRegAddr[1]; the reply
        /// length is shared by both probes, and the vendor id is reply byte 1.
        /// </summary>
        private const byte VendorReadCmd0 = 0x10;
        private const byte VendorReadCmd1 = 0x01;
        private const int VendorReadSize = 4;
        private const int DefaultDdcPort = 1;

        /// <summary>
        /// 透過 I2C 指令判斷目前 FW 版本並映射為 LcdFwVersionKind.A1 / A2 / B1。
        /// 若無法解析回傳 false。成功時將結果寫入暫存檔，
        /// I2C 無法判定時可由 TryLoadFromTemp 載入。
        /// </summary>
        public static bool Detect(
            byte apAddressA1,
            byte apAddressA2B1,
            int i2cSpeed,
            int apDataSize,
            out LcdFwVersionKind version,
            out string vendorName)
        {
            // Set first so every failing path leaves Unknown and an empty vendor name.
            version = LcdFwVersionKind.Unknown;
            vendorName = "";

            // Any exception from the I2C call or the cache write becomes a plain false.
            try
            {
                // A1 (Holtek) 有獨立 identify 指令，優先確認。
                if (TryDetectA1(apAddressA1, i2cSpeed))
                {
                    version = LcdFwVersionKind.A1;
                    vendorName = "Holtek";
                    SaveToTemp(version, vendorName);
                    return true;
                }

                // A2/B1 共用位址，改讀 VendorID。
                if (TryReadVendorId(apAddressA2B1, i2cSpeed, apDataSize, out byte vendorId))
                {
                    // For example, a reply byte of 0x02 yields B1 with vendor "Nuvoton".
                    if (vendorId == LcdFwVendorId.Holtek)
                    {
                        version = LcdFwVersionKind.A2;
                        vendorName = "Holtek";
                    }
                    else if (vendorId == LcdFwVendorId.Nuvoton)
                    {
                        version = LcdFwVersionKind.B1;
                        vendorName = "Nuvoton";
                    }
                    else
                    {
                        // An unrecognised vendor byte returns false at once, without consulting
                        // the temp file.
                        LogUtil.Error("LcdFwVersionDetector", $"Unknown vendor id: 0x{vendorId:X2}");
                        return false;
                    }

                    // The cache is written only after a version has been identified, so a stale
                    // file is only replaced by a good result.
                    SaveToTemp(version, vendorName);
                    return true;
                }

                // I2C 兩種偵測都失敗：可能裝置已進 IAP，改試從暫存檔載入。
                if (TryLoadFromTemp(out version, out vendorName))
                {
                    LogUtil.Info("LcdFwVersionDetector", $"Detect: using temp file (device may be in IAP). Version={version}, Vendor={vendorName}");
                    return true;
                }

                LogUtil.Error("LcdFwVersionDetector", "Detect: neither I2C nor temp file could determine version.");
                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Error("LcdFwVersionDetector", "Detect exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 嘗試從暫存檔讀取 LCD FW 版本（供 I2C 不可用時使用）。
        /// 檔案不存在或內容無法解析時回傳 false。
        /// </summary>
        public static bool TryLoadFromTemp(out LcdFwVersionKind version, out string vendorName)
        {
            version = LcdFwVersionKind.Unknown;
            vendorName = "";
            try
            {
                // This directory and file name must match the ones SaveToTemp writes.
                string tempDir = Path.Combine(Path.GetTempPath(), "GvLcdFwUpdate");
                string tempPath = Path.Combine(tempDir, "version.txt");
                if (!File.Exists(tempPath))
                {
                    return false;
                }

                string text = File.ReadAllText(tempPath);
                if (string.IsNullOrWhiteSpace(text))
                {
                    return false;
                }

                string fwVersion = null;
                string vendor = null;
                // Splitting on both CR and LF with empty entries removed handles CRLF files; keys
                // match case-insensitively, and a repeated key keeps its last value.
                foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string t = line.Trim();
                    if (t.StartsWith("FWVersion=", StringComparison.OrdinalIgnoreCase))
                    {
                        fwVersion = t.Substring("FWVersion=".Length).Trim();
                    }
                    else if (t.StartsWith("Vendor=", StringComparison.OrdinalIgnoreCase))
                    {
                        vendor = t.Substring("Vendor=".Length).Trim();
                    }
                }

                // FWVersion is required; Vendor is optional.
                if (string.IsNullOrEmpty(fwVersion))
                {
                    return false;
                }

                // Only A1, A2 and B1 are accepted, the enum names SaveToTemp writes, so a cached
                // "Unknown" is rejected.
                if (fwVersion.Equals("A1", StringComparison.OrdinalIgnoreCase))
                {
                    version = LcdFwVersionKind.A1;
                }
                else if (fwVersion.Equals("A2", StringComparison.OrdinalIgnoreCase))
                {
                    version = LcdFwVersionKind.A2;
                }
                else if (fwVersion.Equals("B1", StringComparison.OrdinalIgnoreCase))
                {
                    version = LcdFwVersionKind.B1;
                }
                else
                {
                    return false;
                }

                // A file holding only "FWVersion=B1" yields vendor name "B1".
                vendorName = !string.IsNullOrEmpty(vendor) ? vendor : version.ToString();
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Error("LcdFwVersionDetector", "TryLoadFromTemp: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Success depends only on GvReadI2C returning 0; the reply bytes are not examined.
        /// </summary>
        private static bool TryDetectA1(byte apAddress, int i2cSpeed)
        {
            GVDISP_I2C_REGADDR regAddr = CreateRegAddr(apAddress, 256, i2cSpeed);
            Array.Copy(A1IdentifyCommand, 0, regAddr.szRegAddr, 0, A1IdentifyCommand.Length);
            regAddr.nRegAddrUsed = 0;
            regAddr.nDataSize = 256;

            byte[] replyBuff = new byte[VendorReadSize];
            uint ret = I2CDll.GvReadI2C(0, ref regAddr, replyBuff, VendorReadSize);
            return ret == 0;
        }

        private static bool TryReadVendorId(byte apAddress, int i2cSpeed, int apDataSize, out byte vendorId)
        {
            // This default is meaningful only when the method returns true.
            vendorId = LcdFwVendorId.Holtek;

            GVDISP_I2C_REGADDR regAddr = CreateRegAddr(apAddress, 256, i2cSpeed);
            regAddr.szRegAddr[0] = VendorReadCmd0;
            regAddr.szRegAddr[1] = VendorReadCmd1;
            regAddr.nDataSize = 256;

            byte[] replyBuff = new byte[VendorReadSize];
            uint ret = I2CDll.GvReadI2C(0, ref regAddr, replyBuff, VendorReadSize);
            // A zero vendor byte is treated the same as a failed read.
            if (ret != 0 || replyBuff[1] == 0)
            {
                return false;
            }

            vendorId = replyBuff[1];
            return true;
        }

        /// <summary>
        /// Stores the slave address in nSavePort and zeroes the first dataLength bytes of
        /// szRegAddr, so the buffer created by Alloc must be at least that long; both callers pass
        /// 256.
        /// </summary>
        private static GVDISP_I2C_REGADDR CreateRegAddr(byte slaveAddress, int dataLength, int i2cSpeed)
        {
            GVDISP_I2C_REGADDR regAddr = default;
            regAddr.Alloc();
            regAddr.nSavePort = slaveAddress;
            regAddr.nRegAddrUsed = 0;
            regAddr.nDataSize = dataLength;
            regAddr.nI2cSpeed = i2cSpeed;
            regAddr.nDDCPort = DefaultDdcPort;
            for (int i = 0; i < dataLength; i++)
            {
                regAddr.szRegAddr[i] = 0;
            }

            return regAddr;
        }

        /// <summary>
        /// 判定成功後，一次性將 FWVersion + Vendor 寫入暫存檔
        /// （%TEMP%\GvLcdFwUpdate\version.txt）。
        /// TryLoadFromTemp 會讀取此檔。
        /// </summary>
        public static void SaveToTemp(LcdFwVersionKind version, string vendorName)
        {
            // Failures are only logged, so Detect still returns true when caching fails.
            try
            {
                string tempDir = Path.Combine(Path.GetTempPath(), "GvLcdFwUpdate");
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                string fwStr = version.ToString();
                // For B1 from Nuvoton this is "Vendor=Nuvoton\r\nFWVersion=B1\r\n".
                string content = "Vendor=" + vendorName + "\r\nFWVersion=" + fwStr + "\r\n";
                string tempPath = Path.Combine(tempDir, "version.txt");
                string tmpPath = Path.Combine(tempDir, "version.txt.tmp");

                // 先寫入 .tmp 並強制寫入磁碟，再取代目標檔
                using (FileStream fs = new FileStream(tmpPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(content);
                    fs.Write(bytes, 0, bytes.Length);
                    // Flush(true) forces the bytes to disk before the rename, so the target file
                    // does not end up partly written.
                    fs.Flush(true);
                }

                // File.Move throws if the destination exists, so the old file is deleted first.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }

                File.Move(tmpPath, tempPath);
                LogUtil.Info("LcdFwVersionDetector", "Saved to temp: " + tempPath + " => " + fwStr + ", " + vendorName);
            }
            catch (Exception ex)
            {
                LogUtil.Error("LcdFwVersionDetector", "SaveToTemp: " + ex.Message);
            }
        }
    }
}
