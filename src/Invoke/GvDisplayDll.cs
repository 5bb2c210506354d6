/*
 * Declares the display library's P/Invoke entry points for starting and releasing it and for
 * filling a graphics-card information structure. GvDisplayApi treats a zero status from the first
 * two as success.
 */
using Gv_lcd_fw_update.Common;
using Gv_lcd_fw_update.Models.GvDisplay;
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;

namespace Gv_lcd_fw_update.Invoke
{
    public class GvDisplayDll
    {
        /// <summary>
        /// I2CDll binds to this same library file.
        /// </summary>
        private const string ModuleName = "GvDisplayA.dll";

        ///////////////////////////////////////////////////////////////////////////////
        //
        // 初始化
        //
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GvInitDispLib();

        /// <summary>
        /// Cdecl must match the native export; with a wrong convention the stack is left unbalanced
        /// after the call.
        /// </summary>
        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GvFreeDispLib();

        ///////////////////////////////////////////////////////////////////////////////
        //
        // VGA Card 資訊讀取
        //

        [DllImport(ModuleName, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GvGetVgaInfo(ref GVDISP_VGA_INFO vgaInfo);
    }
}
