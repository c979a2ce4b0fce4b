/*
 * Builds the command that sets a door's state. After the base command bytes it sends two data
 * bytes, the door number and the state value, and Unmarshal reads them back from indices 3 and 4.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetDoorState : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Door to set state for
        /// </summary>
        private byte m_doorNumber;

        /// <summary>
        /// New state of door
        /// </summary>
        private DoorState m_doorState;

        /// <summary>
        /// Door to set state for
        /// </summary>
        public byte DoorNumber => m_doorNumber;

        /// <summary>
        /// New state of door
        /// </summary>
        public DoorState DoorState => m_doorState;

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                len += 2;
                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(new byte[] { m_doorNumber, (byte)m_doorState }).ToArray();
            }
        }

        /// <inheritdoc/>
        public override void Unmarshal(byte[] data)
        {
            if (data != null)
            {
                // Needs at least 5 bytes; null or shorter input changes nothing.
                if (data.Length >= 5)
                {
                    base.Unmarshal(data);

                    m_doorNumber = data[3];
                    // The cast does not check the byte against the defined DoorState values, so
                    // any received number is kept.
                    m_doorState = (DoorState)data[4];
                }
            }
        }

        /// <summary>
        /// The door number and state stay 0 until Unmarshal or the other constructor sets them.
        /// </summary>
        public Mode2SetDoorState()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorStateType)
        {
        }

        public Mode2SetDoorState(byte doorNumber, DoorState doorState)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorStateType)
        {
            m_doorNumber = doorNumber;
            m_doorState = doorState;
        }
    }
}
