/*
 * Notification message carrying an alarm type and an alarm state. Each is marshalled as a 4-byte
 * Int32 after the base fields, which is why Size adds 8.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447022u )]
    public class OIP_NotifyAlarm : OpenInterfaceNotifyMessage
    {
        private TOIAlarmType m_alarmType;
        /// <summary>
        /// Defaults to OIAS_ACKNOWLEDGED, while m_alarmType defaults to the enum's zero value,
        /// until the constructor or Unmarshal sets both.
        /// </summary>
        private TOIAlarmState m_alarmState = TOIAlarmState.OIAS_ACKNOWLEDGED;

        #region Accessors
        public TOIAlarmType AlarmType
        {
            get
            {
                return m_alarmType;
            }
        }
        public TOIAlarmState AlarmState
        {
            get
            {
                return m_alarmState;
            }
        }
        #endregion

        public OIP_NotifyAlarm()
        {
        }
        public OIP_NotifyAlarm( TOIAlarmType t, TOIAlarmState s )
        {
            m_alarmType = t;
            m_alarmState = s;
        }
        public override int Size
        {
            get
            {
                return base.Size + 8;
            }
        }

        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            // Type comes before state, and Unmarshal reads in that order; swapping the writes
            // would decode each value as the other.
            w.Write( (int)m_alarmType );
            w.Write( (int)m_alarmState );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            m_alarmType = (TOIAlarmType)r.ReadInt32();
            m_alarmState = (TOIAlarmState)r.ReadInt32();
        }
    }
}
