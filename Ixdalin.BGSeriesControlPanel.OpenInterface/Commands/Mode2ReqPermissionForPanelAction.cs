/*
 * Asks the panel whether each action type in a list is allowed and holds a yes/no answer per type.
 * The request appends one byte per action type, in list order, after the command base. The reply
 * is read as pairs of a type byte and an allowed byte. Marshal writes the pairs back in the same
 * form.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqPermissionForPanelAction : BGSeriesControlPanelCommand
    {
        private List<PermissionActionType> m_actionTypes;
        public Mode2ReqPermissionForPanelAction(List<PermissionActionType> actionTypes) :
          base(BGSeriesControlPanelCommandType.Mode2ReqPermissionForPanelActionType)
        {
            // A null list is rejected at construction, so Length and Marshal can read Count
            // without checking.
            if (actionTypes == null)
            {
                throw new ArgumentNullException("actionTypes");
            }

            // The caller's list is kept, so adding to it later changes what is sent.
            m_actionTypes = actionTypes;
        }

        public override byte Length
        {
            get
            {
                return (byte)(base.Length + m_actionTypes.Count);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                byte[] actions = new byte[m_actionTypes.Count];
                for (int i = 0; i < m_actionTypes.Count; i++)
                {
                    // Cast to byte, so only type values from 0 to 255 go out unchanged.
                    actions[i] = (byte)m_actionTypes[i];
                }
                return base.Marshal.Concat(actions).ToArray();
            }
        }
    }

    public class Mode2ReqPermissionForPanelActionResponse : BGSeriesControlPanelResponse
    {
        private Dictionary<PermissionActionType, bool> m_typesAllowed = new Dictionary<PermissionActionType, bool>();
        public Dictionary<PermissionActionType, bool> TypesAllowed { get { return m_typesAllowed; } }

        public override byte Length
        {
            get
            {
                // Two bytes per entry: the type and its flag.
                return (byte)(base.Length + (2 * m_typesAllowed.Count));
            }
        }

        public override byte[] Marshal
        {
            get
            {
                byte[] rp = new byte[2 * m_typesAllowed.Count];
                int i = 0;
                foreach (var item in m_typesAllowed)
                {
                    rp[i++] = (byte)item.Key;
                    // True goes out as 0x01 and false as 0x00.
                    rp[i++] = (byte)(item.Value ? 0x01 : 0x00);
                }
                return base.Marshal.Concat(rp).ToArray();
            }
        }

        public Mode2ReqPermissionForPanelActionResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null && rawAnswer.Length > 3)
            {
                m_typesAllowed = new Dictionary<PermissionActionType, bool>();
                // Pairs start at index 3, and a trailing odd byte is skipped. Bytes 0x05 0x01 0x06
                // 0x00 after the header give type 5 allowed and type 6 denied. Only 0x01 counts as
                // allowed, and a repeated type keeps its last flag.
                for (int i = 3; i + 1 < rawAnswer.Length; i += 2)
                {
                    m_typesAllowed[(PermissionActionType)rawAnswer[i]] = (rawAnswer[i + 1] == 0x01);
                }
            }
        }

        public Mode2ReqPermissionForPanelActionResponse(Dictionary<PermissionActionType, bool> typesAllowed) :
          base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPermissionForPanelActionType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            m_typesAllowed = typesAllowed;
        }
    }
}
