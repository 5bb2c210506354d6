/*
 * Declares the display library's I2C read and write entry points. Both take a request structure by
 * reference that describes the target address, port, speed and data. I2CApi.SendData uses the
 * write entry.
 */
using Gv_lcd_fw_update.Common;
using Gv_lcd_fw_update.Models.GvDisplay;
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;

namespace Gv_lcd_fw_update.Invoke
{
    public class I2CDll
    {
        /// <summary>
        /// This is the same library file GvDisplayDll loads.
        /// </summary>
        private const string ModuleName = "GvDisplayA.dll";

        /////////////////////////////////////////////////////////////////////////
        #region i2c protocol
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GvWriteI2C(int nGpuIndex, ref GVDISP_I2C_REGADDR pRegAddr);

        /// <summary>
        /// The byte array is passed as a pointer to its first element, so its length must cover
        /// nSize, which defaults to 4.
        /// </summary>
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GvReadI2C(int nGpuIndex, ref GVDISP_I2C_REGADDR pRegAddr, byte[] szData, int nSize = 4);
        #endregion
    }
}
