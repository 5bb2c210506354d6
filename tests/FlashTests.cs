/*
 * Checks, byte for byte, the I2C writes that the two flashing paths send through the stubbed
 * display library. Each test resets the stub first, so the write log holds only that test's
 * traffic. The A1 test calls the IapHostA1 steps in the order start, erase, CRC, flash, run. The
 * A2 tests let IapProgrammer.Update run the whole sequence from a file. Expected frames are built
 * from the test image, the local CRC and Packet.
 */
using Gv_lcd_fw_update.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Gv_lcd_fw_update.Tests
{
    public class FlashTests
    {
        private const byte ApAddress = 0xA0;
        private const byte IapAddress = 0xA2;

        /// <summary>
        /// Bytes run 1, 2, 3 and wrap past 255; for lengths 20 and 100 no byte is 0x00 or 0xFF, so
        /// image data never matches the padding in the expected frames.
        /// </summary>
        private static byte[] Image(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i + 1)).ToArray();
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE, worked out bit by bit here to check the flashers' own.
        /// </summary>
        private static int Crc(byte[] data)
        {
            int crc = 0xFFFF;
            foreach (byte b in data)
            {
                for (int bit = 7; bit >= 0; bit--)
                {
                    // Bits are taken most significant first: when crc's bit 15 differs from the
                    // data bit, the shifted value is XORed with 0x1021, and the mask keeps the
                    // result in 0..0xFFFF so it splits into the high and low bytes the frames
                    // carry.
                    bool top = ((crc >> 15) & 1) != (((b >> bit) & 1));
                    crc = ((crc << 1) & 0xFFFF) ^ (top ? 0x1021 : 0);
                }
            }
            return crc;
        }

        private static byte[] Bytes(params int[] values)
        {
            return values.Select(v => (byte)v).ToArray();
        }

        [Fact]
        public void SendData_RetriesThreeTimesThenFails_SendsGoodWriteOnce()
        {
            // With writes to 0xA2 failing, three logged attempts and a false result are expected;
            // to 0xA0 the same call logs exactly one write.
            StubDevice.Reset(fail: "A2");
            Assert.False(I2CApi.SendData(0, Bytes(1, 2, 3), 3, IapAddress));
            Assert.Equal(3, StubDevice.Writes().Count);

            StubDevice.Reset(fail: "A2");
            Assert.True(I2CApi.SendData(0, Bytes(1, 2, 3), 3, ApAddress));
            Assert.Equal(new[] { Bytes(ApAddress, 1, 2, 3) }, StubDevice.Writes());
        }

        [Fact]
        public void A1_FlashInFlashA1ByCodeOrder_WritesEveryFrame()
        {
            StubDevice.Reset();
            byte[] image = Image(20);
            var progress = new List<float>();
            var flasher = new IapHostA1(100, 0);
            // The code size becomes the start address of the data frames (0x2000 + offset) and
            // appears as 0x20, 0x00 in the erase frame, ahead of the image length 20.
            flasher.SetIAPCodeSize(0x2000);
            flasher.SetAPFlashTable(image);

            Assert.True(flasher.StartIAP(ApAddress));
            Assert.True(flasher.Erase_12ByteMode(IapAddress));
            Assert.True(flasher.SubmitCRCAP(IapAddress));
            Assert.True(flasher.FlashAP_12ByteMode(IapAddress, progress.Add));
            Assert.True(flasher.StartAP(IapAddress));

            int crc = Crc(image);
            var expected = new List<byte[]>
            {
                Bytes(ApAddress, 0xFF, 0x01, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF),
                Bytes(IapAddress, 0xF0, 0x01, 0, 0, 0x20, 0x00, 0, 0, 0, 20, 0xFF, 0xFF),
                Bytes(IapAddress, 0xF3, 0x01, 0, 0, 0, 20, crc >> 8, crc & 0xFF, 0xFF, 0xFF, 0xFF, 0xFF),
            };
            // Six data bytes go in each frame, so 20 bytes give offsets 0, 6, 12 and 18, and the
            // last frame holds bytes 18 and 19 followed by four 0xFF.
            for (int offset = 0; offset < 20; offset += 6)
            {
                int address = 0x2000 + offset;
                var frame = new List<byte> { IapAddress, 0xF1, 0x01, 0, 0, (byte)(address >> 8), (byte)address };
                frame.AddRange(Enumerable.Range(offset, 6).Select(i => i < 20 ? image[i] : (byte)0xFF));
                expected.Add(frame.ToArray());
            }
            expected.Add(Bytes(IapAddress, 0xF2, 0x01, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF));
            Assert.Equal(expected, StubDevice.Writes());
            Assert.Equal(1f, progress.Last());
        }

        [Fact]
        public void A1_EraseFailsWhenIapAddressFails()
        {
            StubDevice.Reset(fail: IapAddress.ToString("X2"));
            var flasher = new IapHostA1(100, 0);
            flasher.SetAPFlashTable(Image(20));
            Assert.False(flasher.Erase_12ByteMode(IapAddress));
        }

        [Fact]
        public void A2_Update_WritesJumpEraseBlocksCrcAndRun()
        {
            StubDevice.Reset();
            byte[] image = Image(100);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, image);
            var progress = new List<float>();

            // A 100-byte image gives six 65-byte writes: the start command to the AP address,
            // padded with zeros rather than 0xFF, then erase, two data blocks, CRC and run.
            var programmer = new IapProgrammer(0, 100);
            Assert.True(programmer.Update(ApAddress, IapAddress, path, progress.Add));

            List<byte[]> writes = StubDevice.Writes();
            Assert.Equal(6, writes.Count);
            Assert.Equal(new byte[] { ApAddress, 0xFF, 0x01 }.Concat(new byte[62]), writes[0]);
            Assert.Equal(Packet(0xF0), writes[1]);
            for (int block = 0; block < 2; block++)
            {
                // Data starts at index 9, so a packet holds 56 bytes: block 0 carries bytes 0 to
                // 55 and block 1 the other 44, with 0xFF after them.
                byte[] packet = Packet(0xF1, 0, 0, 0, 100, 0, block);
                int length = block == 0 ? 56 : 44;
                Array.Copy(image, block * 56, packet, 9, length);
                Assert.Equal(packet, writes[2 + block]);
            }
            int crc = Crc(image);
            Assert.Equal(Packet(0xF3, 0, 0, 0, 100, crc >> 8, crc & 0xFF), writes[4]);
            Assert.Equal(Packet(0xF2), writes[5]);
            Assert.Equal(1f, progress.Last());
        }

        [Fact]
        public void A2_Update_FailurePaths()
        {
            // The missing file fails before any write, so LastError names the path; with a real
            // file, the failing IAP address stops the update at erase.
            StubDevice.Reset(fail: IapAddress.ToString("X2"));
            string missing = Path.Combine(Path.GetTempPath(), "no-such-ap-file");
            var programmer = new IapProgrammer(0, 100);
            Assert.False(programmer.Update(ApAddress, IapAddress, missing, null));
            Assert.Equal("AP file not found: " + missing, programmer.LastError);

            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Image(100));
            Assert.False(programmer.Update(ApAddress, IapAddress, path, null));
            Assert.Equal("erase APROM fail!", programmer.LastError);
        }

        /// <summary>
        /// A 64-byte packet to the IAP address as the stand-in logs it: command, then the given
        /// bytes, the rest 0xFF.
        /// </summary>
        private static byte[] Packet(int command, params int[] rest)
        {
            // Byte 2 is always 0x01, as in the A1 frames.
            byte[] packet = Enumerable.Repeat((byte)0xFF, 65).ToArray();
            packet[0] = IapAddress;
            packet[1] = (byte)command;
            packet[2] = 0x01;
            for (int i = 0; i < rest.Length; i++) packet[3 + i] = (byte)rest[i];
            return packet;
        }
    }
}
