/*
 * Declares a three-member enum numbered 1 to 3 and a bus/device/function location struct.
 */
namespace Gv_lcd_fw_update.Models.GvDisplay {
    public enum VGA_TYPE : int
    {
        ATI = 1,        
        NVIDIA,
        INTEL,
    }
    
    public struct GVDISP_VGA_LOC
    {        
        public byte acBus;
        public byte acDevice;
        public byte acFunction;
    }
    
}
