/*
 * Plain data holder describing one graphics card: its index, type, names, versions, PCI
 * identifiers, memory size, device path, driver details, firmware version, physical location and a
 * Feature value. The properties are set independently, with no checks.
 */
namespace Gv_lcd_fw_update.Models.GvDisplay
{
    public class VgaInfo
    {
        public int CardIndex { get; set; } // 卡号
        public int CardType { get; set; } // 卡类型
        public string Modelname { get; set; } // 卡名字
        public string ModelVersion { get; set; } // 卡版本
        public string BiosVersion { get; set; } // BIOS版本
        public string PID { get; set; } // PID
        public int MemorySize { get; set; } // 卡显存大小
        public ushort VID { get; set; } // VID
        public ushort DID { get; set; } // DID
        public ushort SSID { get; set; } // SSID
        public ushort SVID { get; set; } // SVID
        public string DevInsPath { get; set; } // 设备实例路径
        public string DevDesc { get; set; } // 设备描述
        public string DrvDate { get; set; } // 驱动日期
        public string DrvVersion { get; set; } // 驱动版本
        public string FwVersion { get; set; } // 固件版本
        public VgaLocation Loc { get; set; } // 卡所在物理地点
        public uint Feature { get; set; }
    }
}
