using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// This class holds a single event of a Mode2ReqRawHistoryEvents response.
    /// </summary>
    public class EventLogData
    {
        private uint m_eventNr;
        private SeriesEventLogData m_eventId;
        private UInt16 m_area;
        private UInt16 m_p1;
        private UInt16 m_p2;
        private UInt16 m_p3;
        private PanelTimestamp m_panelTimestamp;
        private Byte[] m_remainder;

        /// <summary>The panel event number of this event.</summary>
        public UInt32 EventNr
        { 
            get { return m_eventNr; }
        }

        /// <summary>Log event-identifier.</summary>
        public SeriesEventLogData EventId
        {
            get { return m_eventId; }
        }

        /// <summary>Area related to the event log.</summary>
        public UInt16 Area
        {
            get { return m_area; }
        }

        /// <summary>First parameter, meaning depends on the event id.</summary>
        public UInt16 P1
        {
            get { return m_p1; }
        }

        /// <summary>Second parameter, meaning depends on the event id.</summary>
        public UInt16 P2
        { 
            get { return m_p2; }
        }

        /// <summary>Third parameter, meaning depends on the event id.</summary>
        public UInt16 P3
        {
            get { return m_p3; }
        }

        /// <summary>Panel Time Stamp with the timestamp of the event</summary>
        public PanelTimestamp Timestamp
        {
            get { return m_panelTimestamp; }
        }

        /// <summary>Remaining bytes in the event</summary>
        public byte[] Remainder
        {
            // Returns the stored array itself, so changes by the caller are visible through this
            // event.
            get { return m_remainder; }
        }

        /// <summary>
        /// Constructor taking the decoded values of an event.
        /// </summary>
        /// <param name="eventNumber">The event number</param>
        /// <param name="id">EventId</param>
        /// <param name="area">Area</param>
        /// <param name="firstParameter">P1</param>
        /// <param name="secondParameter">P2</param>
        /// <param name="thirdParameter">P3</param>
        /// <param name="timestamp">Panel Time Stamp</param>
        /// <param name="remainder">any unmapped bytes</param>
        public EventLogData(UInt32 eventNumber, UInt16 id, UInt16 area, UInt16 firstParameter, UInt16 secondParameter, UInt16 thirdParameter, UInt32 timestamp, Byte[] remainder)
        {
            m_eventNr = eventNumber;
            // The id is cast without validation, so unknown ids keep their numeric value.
            m_eventId = (SeriesEventLogData)id;
            m_area = area;
            m_p1 = firstParameter;
            m_p2 = secondParameter;
            m_p3 = thirdParameter;
            m_remainder = remainder;
            // The timestamp is split into its parts here, once, when the event is created.
            m_panelTimestamp = new PanelTimestamp(timestamp);
        }

        /// <summary>
        /// On creation creates a pseudo-UTC, typically sent as a separate parameter within a command, in Panel Timestamp.
        /// </summary>
        public class PanelTimestamp
        {
            private UInt32 m_timeStamp;
            private byte m_year;
            private byte m_month;
            private byte m_day;
            private byte m_hour;
            private byte m_minute;
            private byte m_second;

            public byte Year
            {
                get { return m_year; }
            }

            public byte Month
            {
                get { return m_month; }
            }

            public byte Day
            {
                get { return m_day; }
            }

            public byte Hour
            {
                get { return m_hour; }
            }

            public byte Minute
            {
                get { return m_minute; }
            }

            public byte Second
            {
                get { return m_second; }
            }

            /// <summary>Constructor taking 4 separate bytes (Values 0x00 .. 0xFF)</summary>
            /// <param name="firstValue">First byte = bit 24-31</param>
            /// <param name="secondValue">Second byte = bit 16-23</param>
            /// <param name="thirdValue">Third byte = bit 8-15</param>
            /// <param name="fourthValue">Fourth byte = bit 0-7</param>
            public PanelTimestamp(Byte firstValue, Byte secondValue, Byte thirdValue, Byte fourthValue)
            {
                // Big-endian assembly: bytes 0x12, 0x34, 0x56, 0x78 give 0x12345678.
                m_timeStamp = ((UInt32)firstValue << 24) | ((UInt32)secondValue << 16) | ((UInt32)thirdValue << 8) | ((UInt32)fourthValue);

                Parse();
            }

            /// <summary>Constructor taking Timestamp</summary>
            /// <param name="timestamp"></param>
            public PanelTimestamp(UInt32 timestamp)
            {
                m_timeStamp = timestamp;

                Parse();
            }

            /// <summary>
            /// Parses the time in its constituent parts.
            /// </summary>
            private void Parse()
            {
                // The 32 bits split with no gaps or overlap: year 26 to 31, month 22 to 25, day 17
                // to 21, hour 12 to 16, minute 6 to 11, second 0 to 5. For example, 0x0000A780
                // gives hour 10, minute 30, second 0. No field is range-checked, so month can read
                // up to 15, hour up to 31, and minute or second up to 63.
                m_year = (byte)((((m_timeStamp >> 26) & 0x3f)));
                m_month = (byte)((((m_timeStamp >> 22) & 0xf)));
                m_day = (byte)((((m_timeStamp >> 17) & 0x1f)));
                m_hour = (byte)((((m_timeStamp >> 12) & 0x1f)));
                m_minute = (byte)((((m_timeStamp >> 6) & 0x3f)));
                m_second = (byte)((((m_timeStamp >> 0) & 0x3f)));
            }

            /// <summary>
            /// Override to string to return DD/MM/YYYY - HH:MM:SS
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Output order is day/month/year. The year field is an offset added to 2010, and
                // its 6 bits allow offsets 0 to 63.
                return string.Format(CultureInfo.CurrentCulture, "{2:D2}/{1:D2}/{0:D4} - {3:D2}:{4:D2}:{5:D2}", (int)m_year + 2010, (int)m_month, (int)m_day, (int)m_hour, (int)m_minute, (int)m_second);
            }
        }
    }

    /// <summary>
    /// Handles command Mode2ReqRawHistoryEventsType.
    /// </summary>
    public class Mode2ReqRawHistoryEventsResponse : BGSeriesControlPanelResponse
    {
        /// <summary>
        /// Each event record is 16 bytes: event id 2, area 2, P1 to P3 2 each, timestamp 4, and 2
        /// trailing bytes kept as Remainder.
        /// </summary>
        private readonly int EVENTBLOCKLENGTH = 16;

        /// <summary>
        /// Field m_nrEvents - number of events in the response
        /// </summary>
        private byte m_nrEvents;

        /// <summary>
        /// Field m_startingEvent - starting event used in the command.
        /// </summary>
        private uint m_startingEvent;

        /// <summary>
        /// Structure with decoded Events.
        /// </summary>
        private List<EventLogData> m_events = new List<EventLogData>();

        /// <summary>
        /// Property Field NumberOfEvents (see field m_nrEvents) (set by Constructor).
        /// </summary>
        public byte NumberOfEvents
        {
            // This is 0 for an invalid response or one shorter than 8 bytes.
            get { return m_nrEvents; }
        }
        
        /// <summary>
        /// Property field StartingEvent (set by Constructor).
        /// </summary>
        public uint StartingEvent
        {
            get { return m_startingEvent; }
        }

        /// <summary>
        /// Property field EventsList (set by Constructor) containing events starting at StartingEvent,
        /// field NumberOfEvents contains number of events in the list.
        /// </summary>
        public ReadOnlyCollection<EventLogData> EventsList
        {
            // Each call returns a new read-only wrapper over the same list, not a copy.
            get { return m_events.AsReadOnly(); }
        }

        /// <summary>
        /// Constructor taking raw RawHistoryEvents Data and command..
        /// </summary>
        /// <param name="cmd">The original command that was sent to the panel that generated this response.</param>
        /// <param name="rawAnswer">The Data received from the panel for the noted command.</param>
        public Mode2ReqRawHistoryEventsResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            // rawAnswer Mode2 Response Header, Resp_Len, Response Type, Number of Events Returned [3], 
            // Starting event No 4 byte int [4][5][6][7]
            // Event 1 [8] - [23]
            // Event 2 [24] - [39] ...

            if (this.ValidResponse && rawAnswer != null && rawAnswer.Length >= 8)
            {
                m_nrEvents = rawAnswer[3];
                // The starting event number is big-endian over bytes 4 to 7.
                m_startingEvent = ((UInt32)rawAnswer[4] << 24) | ((UInt32)rawAnswer[5] << 16) | ((UInt32)rawAnswer[6] << 8) | rawAnswer[7];
                // Events are numbered consecutively from the starting number. No per-record event
                // number is read.
                uint eventNr = m_startingEvent;

                // only decode the events that are completely present in the response
                int availableEvents = (rawAnswer.Length - 8) / EVENTBLOCKLENGTH;
                // Only events fully present are decoded. For example, a length of 40 gives (40 -
                // 8) / 16 = 2, so a claimed count of 3 becomes 2. After this, NumberOfEvents
                // always equals the number of decoded events, and leftover partial bytes are
                // ignored.
                if (m_nrEvents > availableEvents)
                {
                    m_nrEvents = (byte)availableEvents;
                }

                // extract the events if available
                for (byte eventIndex = 0; eventIndex < m_nrEvents; eventIndex++)
                {
                    // Record n starts at 8 + n * 16, so record 1 starts at 24. All multi-byte
                    // fields are big-endian.
                    EventLogData eventData = new EventLogData(eventNr,                                   // eventnr
                                                              (UInt16)((UInt16)(rawAnswer[8 + (eventIndex * EVENTBLOCKLENGTH)] << 8) | rawAnswer[9 + (eventIndex * EVENTBLOCKLENGTH)]),    // EventId [8][9]
                                                              (UInt16)((UInt16)(rawAnswer[10 + (eventIndex * EVENTBLOCKLENGTH)] << 8) | rawAnswer[11 + (eventIndex * EVENTBLOCKLENGTH)]),    // Area [10][11]
                                                              (UInt16)((UInt16)(rawAnswer[12 + (eventIndex * EVENTBLOCKLENGTH)] << 8) | rawAnswer[13 + (eventIndex * EVENTBLOCKLENGTH)]),    // P1 [12][13]
                                                              (UInt16)((UInt16)(rawAnswer[14 + (eventIndex * EVENTBLOCKLENGTH)] << 8) | rawAnswer[15 + (eventIndex * EVENTBLOCKLENGTH)]),    // P2 [14][15]
                                                              (UInt16)((UInt16)(rawAnswer[16 + (eventIndex * EVENTBLOCKLENGTH)] << 8) | rawAnswer[17 + (eventIndex * EVENTBLOCKLENGTH)]),    // P3 [16][17]
                                                              (UInt32)((UInt32)rawAnswer[18 + (eventIndex * EVENTBLOCKLENGTH)] << 24) |
                                                                      ((UInt32)rawAnswer[19 + (eventIndex * EVENTBLOCKLENGTH)] << 16) |
                                                                      ((UInt32)rawAnswer[20 + (eventIndex * EVENTBLOCKLENGTH)] << 8) |  (rawAnswer[21 + (eventIndex * EVENTBLOCKLENGTH)]),      // PanelTimeStamp[18][19][20][21]
                                                              new byte[] { rawAnswer[22 + (eventIndex * EVENTBLOCKLENGTH)], rawAnswer[23 + (eventIndex * EVENTBLOCKLENGTH)] } );                                                     // DLR and Filler [22][23]
                    m_events.Add(eventData);
                    // Incremented once per decoded record, so EventNr matches StartingEvent plus
                    // the record index.
                    eventNr++;
                }
            }
        }
    }
}
