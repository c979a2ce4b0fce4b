/*
 * Converts between lists of 1-based numbers and packed bit masks, where number n sets bit
 * 7-((n-1)%8) of byte (n-1)/8, so numbers 1 to 8 fill the first byte from its highest bit down.
 * The ListToMask overloads build masks and the MaskTo methods read them back in ascending order,
 * so for distinct numbers from 1 up the two directions round-trip.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public static class BGSeriesControlPanelHelpers
    {
        public static readonly int ProtocolTypePosition;

        public static byte[] ListToMask(List<ushort> entries)
        {
            byte[] pEntryMask = null;
            if (entries != null)
            {
                // Sorts the caller's list in place so the last entry is the largest, which sets
                // the array size; the caller's list stays reordered afterward.
                entries.Sort();
                // Example: a largest entry of 17 gives ((17-1)/8)+1 = 3 bytes; an empty list gives
                // an empty array, while a null list returns null.
                pEntryMask = new byte[entries.Count == 0 ? 0 : (((entries[entries.Count - 1] - 1) / 8) + 1)];
                foreach (var element in entries)
                {
                    int index = (element - 1) / 8;
                    // Example: entry 10 lands in byte 1 with shift 7-1 = 6, setting 0x40;
                    // duplicates set the same bit again. An entry of 0 yields index 0 and shift 8,
                    // so the cast to byte sets no bit.
                    int mask = 7 - ((element - 1) % 8);
                    pEntryMask[index] |= (byte)(1 << mask);
                }
            }
            return pEntryMask;
        }

        public static byte[] ListToMask(List<byte> entries)
        {
            byte[] pEntryMask = null;
            if (entries != null)
            {
                entries.Sort();
                // Same layout as the ushort overload; since entries are at most 255, the mask is
                // at most ((254/8)+1) = 32 bytes.
                pEntryMask = new byte[entries.Count == 0 ? 0 : (((entries[entries.Count - 1] - 1) / 8) + 1)];
                foreach (var element in entries)
                {
                    int index = (element - 1) / 8;
                    int mask = 7 - ((element - 1) % 8);
                    pEntryMask[index] |= (byte)(1 << mask);
                }
            }
            return pEntryMask;
        }

        public static List<ushort> MaskToUInt16Array(byte[] entries)
        {
            List<ushort> outputArray = new List<ushort>();
            // Unlike ListToMask, a null mask returns an empty list rather than null.
            if (entries != null)
            {
                for (int byteCount = 0; byteCount < entries.Length; byteCount++)
                {
                    for (int currentBit = 1; currentBit <= 8; currentBit++)
                    {
                        // currentBit 1 reads the byte's highest bit, matching ListToMask; example:
                        // 0x40 in byte 1 matches at currentBit 2 and yields (1*8)+2 = 10.
                        if (((entries[byteCount] >> (8 - currentBit)) & 1) == 1)
                        {
                            outputArray.Add((ushort)((byteCount * 8) + currentBit));
                        }
                    }
                }
            }
            return outputArray;
        }

        public static List<byte> MaskToByteArray(byte[] entries)
        {
            List<byte> outputArray = new List<byte>();
            if (entries != null)
            {
                for (int byteCount = 0; byteCount < entries.Length; byteCount++)
                {
                    for (int currentBit = 1; currentBit <= 8; currentBit++)
                    {
                        if (((entries[byteCount] >> (8 - currentBit)) & 1) == 1)
                        {
                            // Numbers above 255, starting from the last bit of byte 31 (31*8+8 =
                            // 256), wrap when cast to byte.
                            outputArray.Add((byte)((byteCount * 8) + currentBit));
                        }
                    }
                }
            }
            return outputArray;
        }
    }
}
