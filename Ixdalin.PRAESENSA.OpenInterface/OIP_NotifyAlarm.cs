using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Message class for OpenInterface notify message for alarm state changed event.
    /// </summary>
    [ClassId((uint)TOIClassId.OIPID_NOTIFY_ALARM)]
    public class OIP_NotifyAlarm : OpenInterfaceNotifyMessage
    {
        private TOIAlarmType m_alarmType;
        /// <summary>
        /// A message built with the parameterless constructor reports this state until Unmarshal
        /// overwrites it.
        /// </summary>
        private TOIAlarmState m_alarmState = TOIAlarmState.OIAS_ACKNOWLEDGED;

        /// <summary>
        /// Property for alarm type.
        /// </summary>
        public TOIAlarmType AlarmType
        {
            get
            {
                return m_alarmType;
            }
        }

        /// <summary>
        /// Property for alarm state.
        /// </summary>
        public TOIAlarmState AlarmState
        {
            get
            {
                return m_alarmState;
            }
        }

        /// <inheritdoc />
        public override Int32 Size
        {
            get
            {
                // Each enum travels as a 4-byte Int32, so the body adds 8 bytes to base.Size. Keep
                // this in step with Marshal and Unmarshal.
                return base.Size +
                                4 +  // m_alarmType
                                4;  // m_alarmState
            }
        }


        /// <summary>
        /// The Default constructor.
        /// </summary>
        public OIP_NotifyAlarm() { }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="t">Alarm type: <see cref="TOIAlarmType"/></param>
        /// <param name="s">Alarm state: <see cref="TOIAlarmState"/></param>
        public OIP_NotifyAlarm (TOIAlarmType t, TOIAlarmState s)
        {
            m_alarmType = t;
            m_alarmState = s;
        }

        /// <inheritdoc />
        public override void Marshal (BinaryWriter w)
        {
            // The base fields come first. The stream has no field tags, so the order here must
            // match Unmarshal exactly.
            base.Marshal(w);
            w.Write((Int32)m_alarmType);
            w.Write((Int32)m_alarmState);
        }

        /// <inheritdoc />
        public override void Unmarshal (BinaryReader r)
        {
            base.Unmarshal(r);
            // The cast does not check the value. A number outside TOIAlarmType becomes an
            // undefined enum value rather than an error.
            m_alarmType = (TOIAlarmType)r.ReadInt32();
            m_alarmState = (TOIAlarmState)r.ReadInt32();
        }
    }
}
