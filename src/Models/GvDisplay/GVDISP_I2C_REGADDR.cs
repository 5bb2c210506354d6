/*
 * I2C register request for native marshaling; szRegAddr is a fixed 256-byte array that Alloc must
 * create before the struct is passed.
 */
using System.Runtime.InteropServices;

namespace Gv_lcd_fw_update.Models.GvDisplay
{
    public struct GVDISP_I2C_REGADDR
    {
        public byte nSavePort;
        public int nRegAddrUsed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] szRegAddr;
        public int nDataSize; 
        public int nI2cSpeed;
        public byte nDDCPort;

        public void Alloc()
        {
            szRegAddr = new byte[256];
        }
    }
}
