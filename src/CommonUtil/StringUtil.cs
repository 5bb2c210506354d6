/*
 * Turns fixed-size character buffers filled by native code into .NET strings. A buffer can hold
 * one string or several packed at a fixed stride. Each string ends at its first NUL or at the
 * stride length, whichever comes first. Errors are logged and yield an empty string or an empty
 * array.
 */
using Gv_lcd_fw_update.Common;
using System;

namespace Gv_lcd_fw_update.CommonUtil
{
    public class StringUtil
    {
        /// <summary>
        /// Reads at most nLength chars from the start; if nLength exceeds the array length, the
        /// index throws and the catch returns "".
        /// </summary>
        public static string GetString(char[] szData, int nLength)
        {

            try
            {
                if (szData == null)
                {
                    return "";
                }
                string sTmp = "";
                for (int i = 0; i < nLength; i++)
                {
                    if (szData[i] == 0)
                    {
                        break;
                    }
                    sTmp += szData[i];
                }
                return sTmp.Replace("\0", "");
            }
            catch (Exception e)
            {
                LogUtil.Error("StringUtil", "GetString fail:" + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Slot nIndex starts at nIndex * nLength. With nLength 32 and nIndex 2, chars 64..95 are
        /// read. A null szData throws and yields "".
        /// </summary>
        public static string GetString(char[] szData, int nLength, int nIndex)
        {
            try
            {
                string sTmp = "";
                for (int i = 0; i < nLength; i++)
                {
                    if (szData[nIndex * nLength + i] == 0)
                    {
                        break;
                    }
                    sTmp += szData[nIndex * nLength + i];
                }

                return sTmp.Replace("\0", "");
            }
            catch (Exception e)
            {
                LogUtil.Error("StringUtil", "GetString fail:" + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Each slot is read by the overload above, which catches its own errors, so an unreadable
        /// slot becomes "" while the others are still returned. A negative nCount throws and gives
        /// an empty array.
        /// </summary>
        public static string[] GetStringArray(char[] szData, int nLength, int nCount)
        {
            try
            {
                string[] szText = new string[nCount];

                for (int i = 0; i < nCount; i++)
                {
                    szText[i] = GetString(szData, nLength, i);
                }
                return szText;
            }
            catch (Exception e)
            {
                LogUtil.Error("StringUtil", "GetStringArray fail:" + e.Message);
                return new string[0];
            }
        }
    }
}
