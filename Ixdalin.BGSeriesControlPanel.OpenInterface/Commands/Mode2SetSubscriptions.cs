/*
 * Builds the command that tells the panel which message kinds to send: a format byte, then one
 * state byte for each of ten subscription kinds, after the base command bytes. Marshal and
 * Unmarshal share one fixed order, so a byte's position, not a tag, decides which subscription it
 * sets. The full constructor sets every state. The parameterless one leaves them at their enum
 * value of 0 for Unmarshal to fill.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetSubscriptions : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// The constructors never change this value. Unmarshal replaces it with whatever byte 3
        /// holds, and Marshal then sends that value.
        /// </summary>
        private byte m_commandFormat = 1; // only 1 is currently supported

        private SubscriptionStateType m_confidenceMessages;

        private SubscriptionStateType m_eventMemory;

        private SubscriptionStateType m_eventLog;

        private SubscriptionStateType m_configChange;

        private SubscriptionStateType m_areaOnOff;

        private SubscriptionStateType m_areaReady;

        private SubscriptionStateType m_outputState;

        private SubscriptionStateType m_pointState;

        private SubscriptionStateType m_doorState;

        /// <summary>
        /// Uses its own enum type, unlike the nine other states.
        /// </summary>
        private WalkTestSubscriptionStateType m_walkTest;

        /// <summary>
        /// Confidence messages
        /// </summary>
        public SubscriptionStateType ConfidenceMessages => m_confidenceMessages;

        /// <summary>
        /// Event Memory
        /// </summary>
        public SubscriptionStateType EventMemory => m_eventMemory;

        /// <summary>
        /// Event Log
        /// </summary>
        public SubscriptionStateType EventLog => m_eventLog;

        /// <summary>
        /// Configuration Change
        /// </summary>
        public SubscriptionStateType ConfigChange => m_configChange;

        /// <summary>
        /// Area On/Off
        /// </summary>
        public SubscriptionStateType AreaOnOff => m_areaOnOff;

        /// <summary>
        /// Area Ready
        /// </summary>
        public SubscriptionStateType AreaReady => m_areaReady;

        /// <summary>
        /// Output State
        /// </summary>
        public SubscriptionStateType OutputState => m_outputState;

        /// <summary>
        /// Point State
        /// </summary>
        public SubscriptionStateType PointState => m_pointState;

        /// <summary>
        /// Door State
        /// </summary>
        public SubscriptionStateType DoorState => m_doorState;

        public WalkTestSubscriptionStateType WalkTest => m_walkTest;

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                // One format byte plus ten state bytes.
                len += 11; // 11 data bytes

                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                // The byte order is format, confidence messages, event memory, event log,
                // configuration change, area on/off, area ready, output state, point state, door
                // state, walk test. Unmarshal reads the same order from indices 3 to 13, so the
                // two must change together.
                return base.Marshal
                  .Concat(new byte[]
                  {
                    m_commandFormat,
                    (byte)m_confidenceMessages,
                    (byte)m_eventMemory,
                    (byte)m_eventLog,
                    (byte)m_configChange,
                    (byte)m_areaOnOff,
                    (byte)m_areaReady,
                    (byte)m_outputState,
                    (byte)m_pointState,
                    (byte)m_doorState,
                    (byte)m_walkTest,
                  })
                  .ToArray();
            }
        }

        /// <inheritdoc/>
        public override void Unmarshal(byte[] data)
        {
            if (data != null)
            {
                // Index 13 must exist, so at least 14 bytes are needed; null or shorter input
                // leaves all fields unchanged.
                if (data.Length > 13)
                {
                    base.Unmarshal(data);

                    m_commandFormat = data[3];
                    // These casts do not check the bytes against the defined enum values, so
                    // unknown numbers are kept as they are.
                    m_confidenceMessages = (SubscriptionStateType)data[4];
                    m_eventMemory = (SubscriptionStateType)data[5];
                    m_eventLog = (SubscriptionStateType)data[6];
                    m_configChange = (SubscriptionStateType)data[7];
                    m_areaOnOff = (SubscriptionStateType)data[8];
                    m_areaReady = (SubscriptionStateType)data[9];
                    m_outputState = (SubscriptionStateType)data[10];
                    m_pointState = (SubscriptionStateType)data[11];
                    m_doorState = (SubscriptionStateType)data[12];
                    m_walkTest = (WalkTestSubscriptionStateType)data[13];
                }
            }
        }

        /// <summary>
        /// Each parameter fills the field at the same position in the byte order, and the format
        /// byte stays 1.
        /// </summary>
        public Mode2SetSubscriptions(
          SubscriptionStateType confidenceMessages,
          SubscriptionStateType eventMem,
          SubscriptionStateType eventLog,
          SubscriptionStateType configChange,
          SubscriptionStateType areaOnOff,
          SubscriptionStateType areaReady,
          SubscriptionStateType outputState,
          SubscriptionStateType pointState,
          SubscriptionStateType doorState,
          WalkTestSubscriptionStateType walkTest)
          : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetSubscriptionsType)
        {
            m_confidenceMessages = confidenceMessages;
            m_eventMemory = eventMem;
            m_eventLog = eventLog;
            m_configChange = configChange;
            m_areaOnOff = areaOnOff;
            m_areaReady = areaReady;
            m_outputState = outputState;
            m_pointState = pointState;
            m_doorState = doorState;
            m_walkTest = walkTest;
        }

        /// <summary>
        /// Every state starts at its enum's zero value and the format at 1 until Unmarshal runs;
        /// Marshal on this object sends those values.
        /// </summary>
        public Mode2SetSubscriptions()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetSubscriptionsType)
        {
        }
    }
}
