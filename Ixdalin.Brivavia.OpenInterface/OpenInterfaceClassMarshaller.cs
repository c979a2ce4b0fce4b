/*
 * Maps numeric class ids to message types and turns a class id plus a binary stream back into a
 * typed message. A static table links each ClassIdAttribute id to its type; it is filled from the
 * executing assembly when the type is initialized, and later through Add. Each instance reads its
 * own id from that attribute. Marshal writes the id and Size as a header that subclasses extend,
 * and GetMessage creates the registered type and lets it Unmarshal the rest of the stream.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface;

public class OpenInterfaceClassMarshaller
{
    private uint m_classType;
    private static Hashtable m_classList = new();
    private static Type m_oiClassType;

    public uint ClassId => m_classType;

    /// <summary>
    /// The header is two 4-byte values, the class id and the size, and subclasses add their own
    /// fields to this.
    /// </summary>
    public virtual int Size => sizeof(uint) + sizeof(uint);

    public virtual bool IsResponse => false;

    static OpenInterfaceClassMarshaller()
    {
#pragma warning disable CS8601 // Possible null reference assignment.
        m_oiClassType = Type.GetType("Ixdalin.Brivavia.OpenInterface.ClassIdAttribute");
#pragma warning restore CS8601 // Possible null reference assignment.
        Add(Assembly.GetExecutingAssembly());
    }

    public OpenInterfaceClassMarshaller()
    {
        // Takes the first ClassIdAttribute declared on the concrete type itself; a type without
        // one throws here, because index 0 does not exist.
        var oica = (ClassIdAttribute)GetType().GetCustomAttributes(m_oiClassType, false)[0];
        m_classType = oica.ClassId;
    }

    public virtual void Marshal(BinaryWriter w)
    {
        if (null == w)
        {
            throw new ArgumentNullException("w");
        }

        w.Write(m_classType);
        // Size is virtual, so a subclass writes its own total here rather than this class's 8.
        w.Write(Size);
    }

    public virtual void Unmarshal(BinaryReader r)
    {
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    public static OpenInterfaceClassMarshaller? GetMessage(uint classId, uint expectedLength, BinaryReader r)
    {
        OpenInterfaceClassMarshaller? m = null;

        try
        {
            var t = (Type?)m_classList[classId];
            // A missing id gives a null type, which makes CreateInstance throw
            // ArgumentNullException; that exception is caught, so the caller gets null.
            m = Activator.CreateInstance(t!) as OpenInterfaceClassMarshaller;
            m?.Unmarshal(r);
        }
        catch (ArgumentNullException)
        {
        }

        return m;
    }

    public static void Add(Assembly ass)
    {
        if (null == ass)
        {
            throw new ArgumentNullException("ass");
        }

        foreach (var asst in ass.GetTypes())
        {
            var oicas = asst.GetCustomAttributes(m_oiClassType, true);

            foreach (var o in oicas)
            {
                var oica = (ClassIdAttribute)o;
                // An id that is already mapped to a different type keeps its first type.
                if (!m_classList.ContainsKey(oica.ClassId) || (object)asst == m_classList[oica.ClassId])
                    m_classList.Add(oica.ClassId, asst);
            }
        }
    }

    public static void Remove()
    {
        // After the table is cleared, GetMessage returns null for every id until Add runs again.
        m_classList.Clear();
    }
}
