/*
 * Wraps a diagnostic event and an action type in a binary message; the event's own marshalled form
 * is nested after the Int32 action.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface;

[ClassId(OpenInterfaceMessageClassConstants.CLASSID_OIP_NotifyDiagEvent)]
public class OIP_NotifyDiagEvent : OpenInterfaceNotifyMessage
{
    public TOIActionType Action => m_actionType;
    public DiagEvent DiagEvent => m_diagEvent!;

    public override int Size => base.Size + sizeof(int) + m_diagEvent!.Size;

    public OIP_NotifyDiagEvent()
    {
        // nothing to do
    }
    public OIP_NotifyDiagEvent(TOIActionType action, DiagEvent diagevent)
    {
        m_actionType = action;
        m_diagEvent = diagevent;
    }

    public override void Marshal(BinaryWriter w)
    {
        base.Marshal(w);
        w.Write((int)m_actionType);
        m_diagEvent!.Marshal(w);
    }

    public override void Unmarshal(BinaryReader r)
    {
        base.Unmarshal(r);
        m_actionType = (TOIActionType)r.ReadInt32();
        // The nested event is read as a class id and then a length, because C# evaluates arguments
        // left to right, and GetMessage builds it. An unregistered id, or a registered type that
        // isn't a DiagEvent, leaves m_diagEvent null.
        m_diagEvent = OpenInterfaceClassMarshaller.GetMessage(r.ReadUInt32(), r.ReadUInt32(), r) as DiagEvent;
    }

    private TOIActionType m_actionType = TOIActionType.OIACT_ACKNOWLEDGED;
    private DiagEvent? m_diagEvent;
}
