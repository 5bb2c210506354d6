/*
 * Flashes an AP image to a device over I2C as a fixed sequence of 64-byte packets built with
 * IapHostA1's frame helpers: a jump request to the AP address, then erase, data blocks, CRC and
 * run to the IAP address. Update reads the whole file first and reports progress from 0 to 1.
 * Every false return sets LastError, either at the first failed step or from a caught exception,
 * which is also logged. The timeoutMs sleeps after the jump and the erase give the device time
 * before the next packet.
 */
using Gv_lcd_fw_update.Common;
using System;
using System.IO;
using System.Threading;

namespace Gv_lcd_fw_update.Api
{
    /// <summary>
    /// Holtek A2 flash over I2C in 64-byte packets: jump request to the AP address, then erase,
    /// 56-byte data blocks laid out as B1's, CRC and run to the IAP address.
    /// </summary>
    public class IapProgrammer
    {
        private const int PACKET_SIZE = 64;
        private const int BLOCK_DATA = 56;

        private readonly int _timeoutMs;
        private readonly int _i2cSpeed;

        /// <summary>
        /// Null until an Update fails, then a short message.
        /// </summary>
        public string LastError { get; private set; }

        public IapProgrammer(int timeoutMs, int i2cSpeed)
        {
            _timeoutMs = timeoutMs;
            _i2cSpeed = i2cSpeed;
        }

        public bool Update(byte apAddress, byte iapAddress, string apFilePath, Action<float> progress)
        {
            try
            {
                if (!File.Exists(apFilePath))
                {
                    LastError = "AP file not found: " + apFilePath;
                    return false;
                }

                byte[] fw = File.ReadAllBytes(apFilePath);
                // Reports the start before any packet is sent, so a caller sees 0 even when a
                // later step fails.
                progress?.Invoke(0f);

                // Step 1: jump request, zero-filled.
                byte[] buf = new byte[PACKET_SIZE];
                buf[0] = 0xFF;
                buf[1] = 0x01;
                if (!I2CApi.SendData(0, buf, buf.Length, apAddress, _i2cSpeed))
                {
                    LogUtil.Error("Gv_lcd_fw_update.Api.IapProgrammer", "Update: GoTo IAP SendData fail");
                    // Device may already be in IAP mode; continue.
                }
                // Runs whether or not the jump request was acknowledged, so a device already in
                // the boot loader also gets the full delay.
                Thread.Sleep(_timeoutMs);

                // Step 2: erase APROM.
                if (!I2CApi.SendData(0, IapHostA1.NewFrame(0xF0, PACKET_SIZE), PACKET_SIZE, iapAddress, _i2cSpeed))
                {
                    LastError = "erase APROM fail!";
                    return false;
                }
                Thread.Sleep(_timeoutMs);

                // Step 3: total length at [2..5], block index at [6..7], data from [8].
                int numBlocks = (fw.Length + BLOCK_DATA - 1) / BLOCK_DATA;
                // Example: a 100-byte image gives (100 + 55) / 56 = 2 blocks; block 1 starts at
                // offset 56 and copies min(56, 44) = 44 bytes into [8..51], leaving [52..63] at
                // 0xFF. An empty image gives no blocks.
                for (int blockIndex = 0; blockIndex < numBlocks; blockIndex++)
                {
                    buf = IapHostA1.NewFrame(0xF1, PACKET_SIZE);
                    IapHostA1.PutBigEndian(buf, 2, fw.Length, 4);
                    IapHostA1.PutBigEndian(buf, 6, blockIndex, 2);
                    int offset = blockIndex * BLOCK_DATA;
                    Array.Copy(fw, offset, buf, 8, Math.Min(BLOCK_DATA, fw.Length - offset));

                    bool sent = false;
                    // Data blocks get up to three attempts, 50 ms apart; every other step fails on
                    // its first error.
                    for (int attempt = 0; attempt < 3 && !sent; attempt++)
                    {
                        sent = I2CApi.SendData(0, buf, buf.Length, iapAddress, _i2cSpeed);
                        if (!sent) Thread.Sleep(50);
                    }
                    if (!sent)
                    {
                        LastError = $"send block {blockIndex} fail!";
                        return false;
                    }
                    progress?.Invoke((float)(blockIndex + 1) / numBlocks);
                }

                // Step 4: length at [2..5], CRC-16/CCITT-FALSE of the image at [6..7].
                buf = IapHostA1.NewFrame(0xF3, PACKET_SIZE);
                IapHostA1.PutBigEndian(buf, 2, fw.Length, 4);
                // The CRC covers only the file bytes as read, not the 0xFF padding of the last
                // block.
                IapHostA1.PutBigEndian(buf, 6, IapHostA1.Crc16Ccitt(fw), 2);
                if (!I2CApi.SendData(0, buf, buf.Length, iapAddress, _i2cSpeed))
                {
                    LastError = "submit CRC fail!";
                    return false;
                }

                // Step 5: run APROM.
                if (!I2CApi.SendData(0, IapHostA1.NewFrame(0xF2, PACKET_SIZE), PACKET_SIZE, iapAddress, _i2cSpeed))
                {
                    LastError = "run APROM fail!";
                    return false;
                }

                // With an empty image the loop reports nothing, so this is then the only report of
                // completion.
                progress?.Invoke(1f);
                return true;
            }
            catch (Exception ex)
            {
                // Also catches file read failures after the existence check.
                LastError = ex.Message;
                LogUtil.Error("Gv_lcd_fw_update.Api.IapProgrammer", "Update: " + ex.Message);
                return false;
            }
        }
    }
}
