/*
 * Mirrors the native graphics-card information structure so it can be filled by reference through
 * GvDisplayDll.GvGetVgaInfo. Fixed arrays hold one entry per card, up to GVDISP_CARD_MAXNUM. The
 * text fields pack every card's string into one flat char array at a fixed stride. Alloc must size
 * every array before the call, and afterwards the string properties use nNumCards to split the
 * text back into one string per card.
 */
using Gv_lcd_fw_update.CommonUtil;
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Gv_lcd_fw_update.Models.GvDisplay
{
    public struct GVDISP_VGA_INFO
    {
        /// <summary>
        /// Number of filled card slots. It drives how many strings each property below returns.
        /// </summary>
        public int nNumCards;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM)]
        public VGA_TYPE[] nCardTypes;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM)]
        public int[] nMemorySizes;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM)]
        public UInt16[] wVIDs;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM)]
        public UInt16[] wDIDs;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM)]
        public UInt16[] wSSIDs;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM)]
        public UInt16[] wSVIDs;

        /// <summary>
        /// Card i's path occupies chars i*100 through i*100+99. The three fields below use strides
        /// of 64, 32 and 32.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM * 100)]
        public char[] szDevInsPath;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM * 64)]
        public char[] szDevDescs;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM * 32)]
        public char[] szDrvDates;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM * 32)]
        public char[] szDrvVersions;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Default.GVDISP_CARD_MAXNUM)]
        public GVDISP_VGA_LOC[] stLocs;

        // 初始化
        public void Alloc()
        {
            // Each array is created at exactly the SizeConst length its MarshalAs declares,
            // matching the fixed layout. nNumCards starts at 0, so the string properties return
            // empty arrays until native code fills the struct.
            nNumCards        = 0;
            nCardTypes       = new VGA_TYPE[Default.GVDISP_CARD_MAXNUM];
            nMemorySizes     = new int[Default.GVDISP_CARD_MAXNUM];
            wVIDs            = new UInt16[Default.GVDISP_CARD_MAXNUM];
            wDIDs            = new UInt16[Default.GVDISP_CARD_MAXNUM];
            wSSIDs           = new UInt16[Default.GVDISP_CARD_MAXNUM];
            wSVIDs           = new UInt16[Default.GVDISP_CARD_MAXNUM];
            szDevInsPath     = new char[Default.GVDISP_CARD_MAXNUM * 100]; // MAX_DISP_VGA_CARDS, MAX_DIS_DEVPATH_LEN
            szDevDescs       = new char[Default.GVDISP_CARD_MAXNUM * 64 ]; // MAX_DISP_VGA_CARDS, 64
            szDrvDates       = new char[Default.GVDISP_CARD_MAXNUM * 32 ]; // MAX_DISP_VGA_CARDS, 32
            szDrvVersions    = new char[Default.GVDISP_CARD_MAXNUM * 32 ]; // MAX_DISP_VGA_CARDS, 32
            stLocs           = new GVDISP_VGA_LOC[Default.GVDISP_CARD_MAXNUM];
        }

        /// <summary>
        /// The stride passed to StringUtil matches the per-card multiplier in the field's
        /// SizeConst. A count above GVDISP_CARD_MAXNUM makes the extra slots read past the array
        /// and come back as "".
        /// </summary>
        public string[] sDevInsPath { get { return StringUtil.GetStringArray(szDevInsPath, 100, nNumCards); } }
        public string[] sDevDescs { get { return StringUtil.GetStringArray(szDevDescs, 64, nNumCards); } }
        public string[] sDrvDates { get { return StringUtil.GetStringArray(szDrvDates, 32, nNumCards); } }
        public string[] sDrvVersions { get { return StringUtil.GetStringArray(szDrvVersions, 32, nNumCards); } }
    }

    /// <summary>
    /// Holds a PCI-style bus, device and function number as plain bytes; this class has no
    /// marshalling layout of its own.
    /// </summary>
    public class VgaLocation
    {
        public byte Bus { set; get; }
        public byte Device { set; get; }
        public byte Function { set; get; }
    }
}
