/*
 * Wraps the native display library's start-up and shutdown calls so callers get a bool instead of
 * a status code or an exception. In both methods a nonzero status or any caught exception logs an
 * error and returns false, and a zero status returns true.
 */
using Gv_lcd_fw_update.Common;
using Gv_lcd_fw_update.Invoke;
using System;
using System.Runtime.ExceptionServices;

namespace Gv_lcd_fw_update.Api
{
    public class GvDisplayApi
    {
        /// <summary>
        /// This attribute lets the catch below receive access violations raised inside the native
        /// call, which the .NET Framework runtime would otherwise not deliver to a managed catch
        /// block.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static bool Init()
        {
            try
            {
                if (GvDisplayDll.GvInitDispLib() != 0)
                {
                    LogUtil.Error("ucVga.GvDisplayApi", "Init fail");
                    return false;
                }
            }
            catch (Exception e)
            {
                LogUtil.Error("ucVga.GvDisplayApi", "Init fail:" + e.Message);
                return false;
            }
            return true;
        }

        [HandleProcessCorruptedStateExceptions]
        public static bool Free()
        {
            try
            {
                if (GvDisplayDll.GvFreeDispLib() != 0)
                {
                    LogUtil.Error("ucVga.GvDisplayApi", "Free fail");
                    return false;
                }
            }
            catch (Exception e)
            {
                LogUtil.Error("ucVga.GvDisplayApi", "Free fail:" + e.Message);
                return false;
            }
            return true;
        }
    }
}
