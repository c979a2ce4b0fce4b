/*
 * Maps the panel-type byte that an identify reply carries at offset 3 to a panel model; 0xFF marks
 * unknown and zero none.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
  public enum PanelId
  {
        None = 0x00,
        Solution2000 = 0x20,
        Solution3000 = 0x21,
        Amax2100 = 0x22,
        Amax3000 = 0x23,
        Amax4000 = 0x24,
        D7412GV4 = 0x79,
        D9412GV4 = 0x84,
        B4512 = 0xA0,
        B5512 = 0xA4,
        B8512G = 0xA6,
    	B9512G = 0xA7,
        B3512 = 0xA8,
        B6512 = 0xA9,
        Unknown = 0xFF
  };
}
