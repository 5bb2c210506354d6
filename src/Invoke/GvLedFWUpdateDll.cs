/*
 * Declares the LCD firmware update library's entry points used by I2CApi. Every one uses the Cdecl
 * convention and returns a 32-bit status, which I2CApi counts as success only when it is zero.
 * Device addresses and sizes are passed as plain ints.
 */
using Gv_lcd_fw_update.Common;
using Gv_lcd_fw_update.Models.GvDisplay;
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;

namespace Gv_lcd_fw_update.Invoke
{
    /// <summary>
    /// Each declaration is a direct binding; there is no checking here, and a missing library or
    /// entry point surfaces as an exception when a method is first called. I2CApi catches that
    /// exception and logs it.
    /// </summary>
    public class GvLedFWUpdateDll
    {
        /// <summary>
        /// Resolved through the normal Windows library search when the first call from this class
        /// is made.
        /// </summary>
        private const string ModuleName = "GvLcdFwUpdate.dll";
        ///////////////////////////////////////////////////////////////////////////////
        //
        // Cylarex LCD FW Update
        //
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 I2CInitial(int nIAPCodeSize);

        ///////////////////////////////////////////////////////////////////////////////
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 I2CReadFWVersion(int nAPAddress, int nAPDataSize, int nI2CSpeed, ref float fFWVersion);

        ///////////////////////////////////////////////////////////////////////////////
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 I2CAPChangeToIAP(int nAPAddress);

        ///////////////////////////////////////////////////////////////////////////////
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 I2CIAPChangeToErase12ByteMode(int nIAPAddress);

        ///////////////////////////////////////////////////////////////////////////////
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 I2CIAPSubmitCRCAP(int nIAPAddress);

        ///////////////////////////////////////////////////////////////////////////////
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 I2CIAPSetAPFlashTable(int nAPFileSize);

        ///////////////////////////////////////////////////////////////////////////////
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 I2CIAPFlashAP12ByteMode(int nIAPAddress);

        ///////////////////////////////////////////////////////////////////////////////
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 I2CIAPChangeToAP(int nIAPAddress);
        ///////////////////////////////////////////////////////////////////////////////
    }
}
