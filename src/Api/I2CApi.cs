/*
 * Gives the rest of the program I2C access to a device behind the GPU. SendData fills a
 * register-address request and writes it through the display library, retrying on failure. Every
 * other method forwards to one function of the LCD firmware update library and maps a zero status
 * to true and any other status to false. Only exceptions are logged in those forwarding methods; a
 * nonzero status returns false silently.
 */
using Gv_lcd_fw_update.Common;
using Gv_lcd_fw_update.Invoke;
using Gv_lcd_fw_update.Models.GvDisplay;
using System;

namespace Gv_lcd_fw_update.Api
{
    internal class I2CApi
    {
        /// <summary>
        /// Every request built by SendData uses this DDC port; callers cannot pick another.
        /// </summary>
        private const byte DefaultDdcPort = 1;

        /// <summary>
        /// apAddress is stored as the target device address (nSavePort), and nI2cSpeed is passed
        /// through unchanged, 100 when omitted.
        /// </summary>
        public static bool SendData(int nGpuIndex, byte[] szCmd, int nSize, byte apAddress, int nI2cSpeed = 100)
        {
            try
            {
                GVDISP_I2C_REGADDR pRegAddr = new GVDISP_I2C_REGADDR();
                // Alloc runs before the Array.Copy below writes into szRegAddr.
                pRegAddr.Alloc();
                pRegAddr.nSavePort      = apAddress;
                // Zero register-address bytes are marked as used, so szRegAddr carries the command
                // bytes themselves, nDataSize of them.
                pRegAddr.nRegAddrUsed   = 0;
                pRegAddr.nDDCPort       = DefaultDdcPort;
                pRegAddr.nI2cSpeed      = nI2cSpeed;
                pRegAddr.nDataSize      = nSize;

                // When szCmd is null or nSize is outside 1..256, nothing is copied, but nDataSize
                // still holds nSize and the write below still runs. If szCmd is shorter than
                // nSize, Array.Copy throws and the catch returns false.
                if (szCmd != null && nSize > 0 && nSize <= 256)
                {
                    Array.Copy(szCmd, 0, pRegAddr.szRegAddr, 0, nSize);
                }

                // The same request is sent up to three times. Success on the first, second or
                // third attempt returns true; only a third nonzero status logs and returns false.
                if (I2CDll.GvWriteI2C(nGpuIndex, ref pRegAddr) != 0)
                {
                    if (I2CDll.GvWriteI2C(nGpuIndex, ref pRegAddr) != 0)
                    {
                        if (I2CDll.GvWriteI2C(nGpuIndex, ref pRegAddr) != 0)
                        {
                            LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "SendData GvWriteI2C fail");
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "SendData fail: " + e.Message);
                return false;
            }
        }

        public static bool I2CInitial(int nIAPCodeSize)
        {
            try
            {
                // A nonzero status from the native call gives false without a log entry.
                return GvLedFWUpdateDll.I2CInitial(nIAPCodeSize) == 0;
            }
            catch (Exception e)
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "I2CInitial fail:" + e.Message);
                return false;
            }
        }

        public static bool I2CReadFWVersion(int nAPAddress, int nAPDataSize, int nI2C_Speed, ref float fFWVersion)
        {
            try
            {
                // fFWVersion is written through the reference by the native call. On a thrown
                // exception it keeps whatever value the caller passed in.
                return GvLedFWUpdateDll.I2CReadFWVersion(nAPAddress, nAPDataSize, nI2C_Speed, ref fFWVersion) == 0;
            }
            catch (Exception e)
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "I2CReadFWVersion fail:" + e.Message);
                return false;
            }
        }

        public static bool I2CAPChangeToIAP(int nAPAddress)
        {
            try
            {
                return GvLedFWUpdateDll.I2CAPChangeToIAP(nAPAddress) == 0;
            }
            catch (Exception e)
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "I2CAPChangeToIAP fail:" + e.Message);
                return false;
            }
        }

        public static bool I2CIAPChangeToErase12ByteMode(int nIAPAddress)
        {
            try
            {
                return GvLedFWUpdateDll.I2CIAPChangeToErase12ByteMode(nIAPAddress) == 0;
            }
            catch (Exception e)
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "I2CIAPChangeToErase12ByteMode fail:" + e.Message);
                return false;
            }
        }

        public static bool I2CIAPSetAPFlashTable(int nAPFileSize)
        {
            try
            {
                return GvLedFWUpdateDll.I2CIAPSetAPFlashTable(nAPFileSize) == 0;
            }
            catch (Exception e)
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "I2CIAPSetAPFlashTable fail:" + e.Message);
                return false;
            }
        }

        public static bool I2CIAPSubmitCRCAP(int nIAPAddress)
        {
            try
            {
                return GvLedFWUpdateDll.I2CIAPSubmitCRCAP(nIAPAddress) == 0;
            }
            catch (Exception e)
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "IAPSubmitCRCAP fail:" + e.Message);
                return false;
            }
        }

        public static bool I2CIAPFlashAP12ByteMode(int nIAPAddress)
        {
            try
            {
                return GvLedFWUpdateDll.I2CIAPFlashAP12ByteMode(nIAPAddress) == 0;
            }
            catch (Exception e)
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "IAPFlashAP12ByteMode fail:" + e.Message);
                return false;
            }
        }

        public static bool I2CIAPChangeToAP(int nIAPAddress)
        {
            try
            {
                return GvLedFWUpdateDll.I2CIAPChangeToAP(nIAPAddress) == 0;
            }
            catch (Exception e)
            {
                LogUtil.Error("Gv_lcd_fw_update.Api.I2CApi", "I2CIAPChangeToAP fail:" + e.Message);
                return false;
            }
        }
    }
}
