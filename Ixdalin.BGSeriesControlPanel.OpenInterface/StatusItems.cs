/*
 * Holds five kinds of status item, each encoded as a type byte, an entry-count byte and a run of
 * fixed-size big-endian entries. Area ready state and walk-test point entries take five bytes
 * each; output, point and door entries take three. Each item's Unmarshal reads the count from
 * offset 1, walks the entries from offset 2 and hands each one to its nested entry class. Marshal
 * writes the same layout back, and Length adds the count byte and count times the entry size to
 * the base length. Parsing appends to the item's existing entry list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    ///     'Indicates the areas which are ready to the management station (OI) (i.e. the areas where '
    ///         'there are no unisolated faults). If the Extended Area Ready Status Capability bit is '
    ///         'enabled in the Optional Protocol Features configuration field, the status data also '
    ///         'includes the total number of faults. Otherwise, the number of faulted areas is returned'
    /// </summary>
    public class AreaReadyStatusItem : StatusItem
    {
        /// <summary>
        /// 'Indicates the areas which are ready to the management station (OI) (i.e. the areas where '
        ///         'there are no unisolated faults). If the Extended Area Ready Status Capability bit is '
        ///         'enabled in the Optional Protocol Features configuration field, the status data also '
        ///         'includes the total number of faults. Otherwise, the number of faulted areas is returned'
        /// </summary>
        public AreaReadyStatusItem(List<AreaReadyStateEntry> entries)
            : base(StatusItemDataType.AreaReadyState)
        {
            // Keeps the caller's list itself, so entries later added by Unmarshal land in that
            // list too.
            m_entries = entries;
        }

        /// <summary>
        /// 'Indicates the areas which are ready to the management station (OI) (i.e. the areas where '
        ///         'there are no unisolated faults). If the Extended Area Ready Status Capability bit is '
        ///         'enabled in the Optional Protocol Features configuration field, the status data also '
        ///         'includes the total number of faults. Otherwise, the number of faulted areas is returned'
        /// </summary>
        public AreaReadyStatusItem()
            : base(StatusItemDataType.AreaReadyState)
        { }

        public override int Length
        {
            // One count byte plus five bytes per entry; three entries give base length + 16.
            get { return base.Length + 1 + (5 * m_entries.Count); }
        }

        public override bool Unmarshal(byte[] data)
        {
            // The result stays false only for null data or data shorter than two bytes. A count of
            // 0 then returns true with no entries.
            var unmarshalOK = false;

            if ((data != null) && (data.Length > 1))
            {
                unmarshalOK = true;
                // The count is a byte, so at most 255 entries are read.
                byte nrOfEntries = data[1];
                var index = 2;
                // One scratch buffer serves every entry. Each pass copies the rest of data to its
                // front, so the entry always parses from offset 0; bytes past that copy are left
                // over from earlier passes.
                var data2 = new byte[data.Length];
                for (byte i = 0; i < nrOfEntries; i++)
                {
                    // Fails when the next entry would run past the end. With a count of 2 and 12
                    // bytes, entries at offsets 2 and 7 both fit. With 11 bytes the second entry
                    // fails, yet the first stays added.
                    if (index + AreaReadyStateEntry.Length > data.Length)
                    {
                        unmarshalOK = false;
                        break;
                    }

                    // Copies data.Length - index bytes, from index to the end, so the copy never
                    // runs past data.
                    Array.Copy(data, index, data2, 0, data.Length - index);

                    var stateEntry = new AreaReadyStateEntry();
                    // A single entry is parsed only through the entry's own Unmarshal, which also
                    // checks its length.
                    if (stateEntry.Unmarshal(data2))
                    {
                        index += AreaReadyStateEntry.Length;
                        m_entries.Add(stateEntry);
                    }
                    else
                    {
                        // A failed entry stops the loop and makes the whole item report failure,
                        // keeping the entries already added.
                        unmarshalOK = false;
                        break;
                    }
                }
            }

            return unmarshalOK;
        }

        public override byte[] Marshal
        {
            get
            {
                var result = new List<byte>(0);

                // Type byte first, then the count, matching Unmarshal, which reads the count at
                // offset 1 and skips offset 0.
                result.Add(((byte)StatusItemDataType.AreaReadyState));
                // The count must fit in the single byte that Unmarshal reads back.
                result.Add((byte)m_entries.Count);
                foreach (var item in m_entries)
                {
                    result.AddRange(item.Marshal);
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// One five-byte record: area number high and low byte, a ready-state byte, then fault
        /// count high and low byte.
        /// </summary>
        public class AreaReadyStateEntry
        {
            public ushort AreaNumber { get { return m_areaNumber; } }
 
            public AreaReadyState AreaReady { get { return m_areaReady; } }

            public ushort NumberOfFaults { get { return m_numberOfFaults; } }

            public static int Length { get { return 5; } }

            public byte[] Marshal
            {
                get
                {
                    // Big-endian order, the inverse of Unmarshal below, so an entry round-trips
                    // unchanged.
                    return new byte[] {
                        (byte)(AreaNumber >> 8),
                        (byte)(AreaNumber),
                        ((byte)AreaReady),
                        (byte)(NumberOfFaults >> 8),
                        (byte)(NumberOfFaults),
                        };
                }
            }

            public bool Unmarshal(byte[] data)
            {
                var unmarshalOK = false;

                // Reads only the first five bytes, so a longer buffer such as the scratch copy is
                // accepted.
                if ((data != null) && (data.Length >= 5))
                {
                    unmarshalOK = true;
                    m_areaNumber = (ushort)((data[0] << 8) | data[1]);
                    m_areaReady = ((AreaReadyState)data[2]);
                    // The fault count is rebuilt high byte first, so 0x01 0x2C gives 300.
                    m_numberOfFaults = (ushort)((data[3] << 8) | data[4]);
                }

                return unmarshalOK;
            }

            public AreaReadyStateEntry(ushort areaNumber, AreaReadyState ready, ushort faults)
            {
                m_areaNumber = areaNumber;
                m_areaReady = ready;
                m_numberOfFaults = faults;
            }

            public AreaReadyStateEntry()
            { }

            private ushort m_areaNumber;
            private AreaReadyState m_areaReady;
            private ushort m_numberOfFaults;
        }

        private List<AreaReadyStateEntry> m_entries = new List<AreaReadyStateEntry>();
    }

    public class OutputStateStatusItem : StatusItem
    {
        /// <summary>
        /// Keeps the caller's list itself, not a copy.
        /// </summary>
        public OutputStateStatusItem(List<OutputStateEntry> entries)
            : base(StatusItemDataType.OutputState)
        {
            m_entries = entries;
        }

        public OutputStateStatusItem()
            : base(StatusItemDataType.OutputState)
        { }

        public ReadOnlyCollection<OutputStateEntry> Entries
        {
            get
            {
                return m_entries.AsReadOnly();
            }
        }

        public override int Length
        {
            // Three bytes per entry; two entries give base length + 7.
            get { return base.Length + 1 + (3 * m_entries.Count); }
        }

        public override byte[] Marshal
        {
            get
            {
                var result = new List<byte>(0);

                result.Add(((byte)StatusItemDataType.OutputState));
                result.Add((byte)m_entries.Count);
                foreach (var item in m_entries)
                {
                    result.AddRange(item.Marshal);
                }

                return result.ToArray();
            }
        }

        public override bool Unmarshal(byte[] data)
        {
            var unmarshalOK = false;

            if ((data != null) && (data.Length > 1))
            {
                unmarshalOK = true;
                // Same walk as the area ready item, stepping three bytes per entry from offset 2.
                byte nrOfEntries = data[1];
                var index = 2;
                var data2 = new byte[data.Length];
                for (byte i = 0; i < nrOfEntries; i++)
                {
                    if (index + OutputStateEntry.Length > data.Length)
                    {
                        unmarshalOK = false;
                        break;
                    }

                    // Shifts the next output entry to the front of the scratch buffer.
                    Array.Copy(data, index, data2, 0, data.Length - index);

                    var stateEntry = new OutputStateEntry();
                    if (stateEntry.Unmarshal(data2))
                    {
                        index += OutputStateEntry.Length;
                        m_entries.Add(stateEntry);
                    }
                    else
                    {
                        // Stops at the first failed entry and reports failure, keeping the entries
                        // parsed before it.
                        unmarshalOK = false;
                        break;
                    }
                }
            }

            return unmarshalOK;
        }

        /// <summary>
        /// Three bytes: output number high and low byte, then a status byte.
        /// </summary>
        public class OutputStateEntry
        {
            public ushort OutputNumber { get { return m_outputNumber; } }

            public OutputStatus OutputState { get { return m_status; } }

            public static int Length { get { return 3; } }

            public bool Unmarshal(byte[] data)
            {
                var unmarshalOK = false;

                if ((data != null) && (data.Length >= 3))
                {
                    unmarshalOK = true;
                    m_outputNumber = (ushort)((data[0] << 8) | data[1]);
                    // Any nonzero status byte is stored as 1, so 0x05 reads back as 1 and Marshal
                    // then writes 1, not 0x05.
                    m_status = (OutputStatus)((data[2] == 0) ? 0 : 1);
                }

                return unmarshalOK;
            }

            public byte[] Marshal
            {
                get
                {
                    // Writes the stored status, so after parsing only 0 or 1 leave this entry.
                    return new byte[] {
                        (byte)(OutputNumber >> 8),
                        (byte)(OutputNumber),
                        ((byte)OutputState),
                        };
                }
            }

            public OutputStateEntry(ushort outputNumber, OutputStatus state)
            {
                m_outputNumber = outputNumber;
                m_status = state;
            }

            public OutputStateEntry()
            { }

            private ushort m_outputNumber;
            private OutputStatus m_status;
        }

        private List<OutputStateEntry> m_entries = new List<OutputStateEntry>();
    }

    public class PointStateStatusItem : StatusItem
    {
        public PointStateStatusItem(List<PointStateEntry> entries)
            : base(StatusItemDataType.PointState)
        {
            m_entries = entries;
        }

        public PointStateStatusItem()
            : base(StatusItemDataType.PointState)
        { }

        public ReadOnlyCollection<PointStateEntry> Entries
        {
            get
            {
                return m_entries.AsReadOnly();
            }
        }

        public override int Length
        {
            // Three bytes per point entry after the count byte.
            get { return base.Length + 1 + (3 * m_entries.Count); }
        }

        public override byte[] Marshal
        {
            get
            {
                var result = new List<byte>(0);

                result.Add(((byte)StatusItemDataType.PointState));
                result.Add((byte)m_entries.Count);
                foreach (var item in m_entries)
                {
                    result.AddRange(item.Marshal);
                }

                return result.ToArray();
            }
        }

        public override bool Unmarshal(byte[] data)
        {
            var unmarshalOK = false;

            if ((data != null) && (data.Length > 1))
            {
                unmarshalOK = true;
                byte nrOfEntries = data[1];
                var index = 2;
                // Scratch buffer sized to data, reused for each point entry as in the other items.
                var data2 = new byte[data.Length];
                for (byte i = 0; i < nrOfEntries; i++)
                {
                    if (index + PointStateEntry.Length > data.Length)
                    {
                        unmarshalOK = false;
                        break;
                    }

                    Array.Copy(data, index, data2, 0, data.Length - index);

                    var stateEntry = new PointStateEntry();
                    // Assigning the entry's result to unmarshalOK here gives the same outcome as
                    // in the area ready and output items.
                    if ((unmarshalOK = stateEntry.Unmarshal(data2)))
                    {
                        index += PointStateEntry.Length;
                        m_entries.Add(stateEntry);
                    }
                    else
                    {
                        unmarshalOK = false;
                        break;
                    }
                }
            }

            return unmarshalOK;
        }

        /// <summary>
        /// Three bytes: point number high and low byte, then the status byte stored as given.
        /// </summary>
        public class PointStateEntry
        {
            public ushort PointNumber { get { return m_pointNumber; } }

            public PointStatus PointStatus { get { return m_pointStatus; } }

            public static int Length { get { return 3; } }

            public bool Unmarshal(byte[] data)
            {
                var unmarshalOK = false;

                if ((data != null) && (data.Length >= 3))
                {
                    unmarshalOK = true;
                    m_pointNumber = (ushort)((data[0] << 8) | data[1]);
                    // The byte is cast straight to PointStatus, so values that match no member are
                    // kept as they are.
                    m_pointStatus = (PointStatus)data[2];
                }

                return unmarshalOK;
            }

            public byte[] Marshal
            {
                get
                {
                    // Same byte order as Unmarshal reads.
                    return new byte[] {
                        (byte)(PointNumber >> 8),
                        (byte)(PointNumber),
                        ((byte)PointStatus),
                        };
                }
            }

            public PointStateEntry(ushort pointNumber, PointStatus onOff)
            {
                m_pointNumber = pointNumber;
                m_pointStatus = onOff;
            }

            public PointStateEntry()
            { }

            private ushort m_pointNumber;
            private PointStatus m_pointStatus;
        }

        private List<PointStateEntry> m_entries = new List<PointStateEntry>();
    }

    public class DoorStateStatusItem : StatusItem
    {
        public DoorStateStatusItem(List<DoorStateEntry> entries)
            : base(StatusItemDataType.DoorState)
        {
            m_entries = entries;
        }

        public DoorStateStatusItem()
            : base(StatusItemDataType.DoorState)
        { }

        public ReadOnlyCollection<DoorStateEntry> Entries
        {
            get
            {
                return m_entries.AsReadOnly();
            }
        }

        public override int Length
        {
            get { return base.Length + 1 + (3 * m_entries.Count); }
        }

        public override bool Unmarshal(byte[] data)
        {
            var unmarshalOK = false;

            if ((data != null) && (data.Length > 1))
            {
                unmarshalOK = true;
                // The count at offset 1 limits how many three-byte door entries are read.
                byte nrOfEntries = data[1];
                var index = 2;
                var data2 = new byte[data.Length];
                for (byte i = 0; i < nrOfEntries; i++)
                {
                    if (index + DoorStateEntry.Length > data.Length)
                    {
                        unmarshalOK = false;
                        break;
                    }

                    // Shifts the next door entry to offset 0 of the scratch buffer.
                    Array.Copy(data, index, data2, 0, data.Length - index);

                    var stateEntry = new DoorStateEntry();
                    if ((unmarshalOK = stateEntry.Unmarshal(data2)))
                    {
                        index += DoorStateEntry.Length;
                        // Appended to whatever list the item already holds.
                        m_entries.Add(stateEntry);
                    }
                    else
                    {
                        unmarshalOK = false;
                        break;
                    }
                }
            }

            return unmarshalOK;
        }

        public override byte[] Marshal
        {
            get
            {
                var result = new List<byte>(0);

                // Type byte first, matching offset 0, which Unmarshal skips without checking.
                result.Add(((byte)StatusItemDataType.DoorState));
                result.Add((byte)m_entries.Count);
                foreach (var item in m_entries)
                {
                    result.AddRange(item.Marshal);
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Three bytes: door number high and low byte, then a raw status byte kept as a byte rather
        /// than an enum.
        /// </summary>
        public class DoorStateEntry
        {
            public ushort DoorNumber { get { return m_DoorNumber; } }

            public byte DoorStatus { get { return m_DoorStatus; } }

            public static int Length { get { return 3; } }

            public bool Unmarshal(byte[] data)
            {
                var unmarshalOK = false;

                if ((data != null) && (data.Length >= 3))
                {
                    unmarshalOK = true;
                    m_DoorNumber = (ushort)((data[0] << 8) | data[1]);
                    // Stored and written back unchanged, with no range check.
                    m_DoorStatus = data[2];
                }

                return unmarshalOK;
            }

            public byte[] Marshal
            {
                get
                {
                    // Same order as Unmarshal: number high byte, low byte, then status.
                    return new byte[] {
                        (byte)(DoorNumber >> 8),
                        (byte)(DoorNumber),
                        (DoorStatus),
                        };
                }
            }

            public DoorStateEntry(ushort doorNumber, byte doorStatus)
            {
                m_DoorNumber = doorNumber;
                m_DoorStatus = doorStatus;
            }

            public DoorStateEntry()
            { }

            private ushort m_DoorNumber;
            private byte m_DoorStatus;
        }

        private List<DoorStateEntry> m_entries = new List<DoorStateEntry>();
    }

    public class WalkTestPointStatusItem : StatusItem
    {
        public WalkTestPointStatusItem(List<WalkTestPointStateEntry> entries)
            : base(StatusItemDataType.WalkTestState)
        {
            m_entries = entries;
        }

        public WalkTestPointStatusItem()
            : base(StatusItemDataType.WalkTestState)
        { }

        public override int Length
        {
            // Five bytes per entry; one entry gives base length + 6.
            get { return base.Length + 1 + (5 * m_entries.Count); }
        }

        public override byte[] Marshal
        {
            get
            {
                var result = new List<byte>(0);

                result.Add(((byte)StatusItemDataType.WalkTestState));
                result.Add((byte)m_entries.Count);
                foreach (var item in m_entries)
                {
                    result.AddRange(item.Marshal);
                }

                return result.ToArray();
            }
        }

        public override bool Unmarshal(byte[] data)
        {
            var unmarshalOK = false;

            if ((data != null) && (data.Length > 1))
            {
                unmarshalOK = true;
                // Walk-test entries follow the same count and bounds rules as the other items,
                // five bytes at a time.
                byte nrOfEntries = data[1];
                var index = 2;
                var data2 = new byte[data.Length];
                for (byte i = 0; i < nrOfEntries; i++)
                {
                    if (index + WalkTestPointStateEntry.Length > data.Length)
                    {
                        unmarshalOK = false;
                        break;
                    }

                    Array.Copy(data, index, data2, 0, data.Length - index);

                    var stateEntry = new WalkTestPointStateEntry();
                    // Same assignment pattern as the point and door items; a failure also breaks
                    // the loop.
                    if ((unmarshalOK = stateEntry.Unmarshal(data2)))
                    {
                        index += WalkTestPointStateEntry.Length;
                        m_entries.Add(stateEntry);
                    }
                    else
                    {
                        unmarshalOK = false;
                        break;
                    }
                }
            }

            return unmarshalOK;
        }

        /// <summary>
        /// Five bytes: the untested-point count and then the point number, each high byte first,
        /// followed by a point status byte.
        /// </summary>
        public class WalkTestPointStateEntry
        {
            public ushort UntestedPoints { get { return m_untestedPoints; } }

            public ushort PointNumber { get { return m_pointNumber; } }

            public PointStatus PointStatus { get { return m_pointStatus; } }

            public static int Length { get { return 5; } }

            public bool Unmarshal(byte[] data)
            {
                var unmarshalOK = false;

                if ((data != null) && (data.Length >= 5))
                {
                    unmarshalOK = true;
                    // Offsets 0 and 1 hold the untested count, so an entry 00 03 00 0A 01 gives 3
                    // untested points, point 10 and status 1.
                    m_untestedPoints = (ushort)((data[0] << 8) | data[1]);
                    m_pointNumber = (ushort)((data[2] << 8) | data[3]);
                    m_pointStatus = (PointStatus)data[4];
                }

                return unmarshalOK;
            }

            public byte[] Marshal
            {
                get
                {
                    // Field order matches Unmarshal, with the untested count first.
                    return new byte[] {
                        (byte)(UntestedPoints >> 8),
                        (byte)(UntestedPoints),
                        (byte)(PointNumber >> 8),
                        (byte)(PointNumber),
                        ((byte)PointStatus),
                        };
                }
            }

            public WalkTestPointStateEntry(ushort untestedPoints, ushort pointNumber, PointStatus onOff)
            {
                m_untestedPoints = untestedPoints;
                m_pointNumber = pointNumber;
                m_pointStatus = onOff;
            }

            public WalkTestPointStateEntry()
            { }

            private ushort m_untestedPoints;
            private ushort m_pointNumber;
            private PointStatus m_pointStatus;
        }

        /// <summary>
        /// Starts empty; the list constructor replaces it with the caller's list.
        /// </summary>
        private List<WalkTestPointStateEntry> m_entries = new List<WalkTestPointStateEntry>();
    }
}
