using Gv_lcd_fw_update.Common;
using System;
using System.Threading;

namespace Gv_lcd_fw_update.Api
{
    /// <summary>
    /// Holtek A1 boot-loader host. Every frame is 12 bytes sent through I2CApi.SendData, numbers
    /// big-endian, unused bytes 0xFF. StartIAP goes to the AP address, the other steps to the IAP
    /// address. The AP image is written from flash address IAP code size onward.
    /// </summary>
    public class IapHostA1
    {
        private const int FRAME_SIZE = 12;
        // Image bytes carried by one F1 frame, after the command and the 4-byte flash address.
        private const int FRAME_DATA = 6;

        private readonly int _i2cSpeed;
        private readonly int _timeoutMs;
        private int _iapCodeSize;
        private byte[] _apFlashTable = new byte[0];

        public IapHostA1(int i2cSpeed, int timeoutMs)
        {
            _i2cSpeed = i2cSpeed;
            _timeoutMs = timeoutMs;
        }

        public void SetIAPCodeSize(int nIAPCodeSize)
        {
            _iapCodeSize = nIAPCodeSize;
        }

        public void SetAPFlashTable(byte[] apFlashTable)
        {
            _apFlashTable = apFlashTable;
        }

        /// <summary>
        /// Asks the AP firmware to jump into the boot loader.
        /// </summary>
        public bool StartIAP(int apAddress)
        {
            return Send(apAddress, NewFrame(0xFF), "StartIAP");
        }

        /// <summary>
        /// Erases from the IAP code size for the image length, then gives the boot loader
        /// timeoutMs to finish.
        /// </summary>
        public bool Erase_12ByteMode(int iapAddress)
        {
            byte[] frame = NewFrame(0xF0);
            PutBigEndian(frame, 2, _iapCodeSize, 4);
            PutBigEndian(frame, 6, _apFlashTable.Length, 4);
            if (!Send(iapAddress, frame, "Erase_12ByteMode"))
            {
                return false;
            }
            Thread.Sleep(_timeoutMs);
            return true;
        }

        public bool SubmitCRCAP(int iapAddress)
        {
            byte[] frame = NewFrame(0xF3);
            PutBigEndian(frame, 2, _apFlashTable.Length, 4);
            PutBigEndian(frame, 6, Crc16Ccitt(_apFlashTable), 2);
            return Send(iapAddress, frame, "SubmitCRCAP");
        }

        /// <summary>
        /// Writes the image 6 bytes a frame, each frame naming the flash address of its first
        /// byte. Progress is reported after each frame as a fraction from 0 to 1.
        /// </summary>
        public bool FlashAP_12ByteMode(int iapAddress, Action<float> progress)
        {
            int numFrames = (_apFlashTable.Length + FRAME_DATA - 1) / FRAME_DATA;
            for (int frameIndex = 0; frameIndex < numFrames; frameIndex++)
            {
                int offset = frameIndex * FRAME_DATA;
                byte[] frame = NewFrame(0xF1);
                PutBigEndian(frame, 2, _iapCodeSize + offset, 4);
                // Only the last frame can carry fewer than 6 bytes; the rest stays 0xFF.
                Array.Copy(_apFlashTable, offset, frame, 6, Math.Min(FRAME_DATA, _apFlashTable.Length - offset));
                if (!Send(iapAddress, frame, $"FlashAP_12ByteMode frame {frameIndex}"))
                {
                    return false;
                }
                progress?.Invoke((float)(frameIndex + 1) / numFrames);
            }
            return true;
        }

        /// <summary>
        /// Asks the boot loader to run the new AP firmware.
        /// </summary>
        public bool StartAP(int iapAddress)
        {
            return Send(iapAddress, NewFrame(0xF2), "StartAP");
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE: polynomial 0x1021, initial value 0xFFFF, no reflection.
        /// </summary>
        internal static ushort Crc16Ccitt(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Writes the low size bytes of value at buf[offset], most significant first.
        /// </summary>
        internal static void PutBigEndian(byte[] buf, int offset, int value, int size)
        {
            for (int i = 0; i < size; i++)
            {
                buf[offset + i] = (byte)((value >> (8 * (size - 1 - i))) & 0xFF);
            }
        }

        /// <summary>
        /// A frame of size bytes filled with 0xFF, starting with the command and 0x01.
        /// </summary>
        internal static byte[] NewFrame(byte command, int size = FRAME_SIZE)
        {
            byte[] frame = new byte[size];
            for (int i = 0; i < frame.Length; i++) frame[i] = 0xFF;
            frame[0] = command;
            frame[1] = 0x01;
            return frame;
        }

        private bool Send(int address, byte[] frame, string step)
        {
            if (!I2CApi.SendData(0, frame, FRAME_SIZE, (byte)address, _i2cSpeed))
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.IapHostA1", step + " SendData fail");
                return false;
            }
            return true;
        }
    }
}
