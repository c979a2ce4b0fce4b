using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Class to marshal and unmarshal the objects which inherit from this class.
    /// All the messages, network change and property change objects derive from this class.
    /// </summary>
    public class OpenInterfaceClassMarshaller
    {
        /// <summary>
        /// Maps each class id to the Type that carries that ClassIdAttribute. It is shared by every
        /// instance, filled by the static constructor and extended by Add. Lookups box the UInt32
        /// id, and boxed UInt32 keys compare by value.
        /// </summary>
        private static Hashtable m_classList;
        /// <summary>
        /// The ClassIdAttribute type, resolved by name once. It is the filter for every
        /// GetCustomAttributes call in this class.
        /// </summary>
        private static Type m_oiClassType;
        private UInt32 m_classType;

        /// <summary>
        /// Property to set and get unique class id.
        /// </summary>
        public UInt32 ClassId
        {
            get
            {
                return m_classType;
            }
        }

        /// <summary>
        /// Virtual property to get message length. Override property to calculate the message length for specific message.
        /// </summary>
        public virtual Int32 Size
        {
            // Header only: four bytes of class id plus four bytes of length, so 8. Marshal writes
            // this value as the length field and SendMessage allocates exactly this many bytes. An
            // override must therefore return header plus payload, for example 8 + 12 = 20 for a
            // 12-byte payload.
            get
            {
                // Sixe of the message length field and the object unique class id.
                return 2 * 4;
            }
        }

        /// <summary>
        /// Virtual property to return valid response true/flase. Override this property 
        /// to return true for any message which is a response for telegram.
        /// </summary>
        public virtual Boolean IsResponse
        {
            get
            {
                // Override where necessary
                return false;
            }
        }

        // Constructor to create the dictionary for class Id and its type.
        static OpenInterfaceClassMarshaller()
        {
            m_classList = new Hashtable();
            // This must be assigned before Add runs on the next line, because Add filters types by
            // it.
            m_oiClassType = System.Type.GetType("Ixdalin.PRAESENSA.OpenInterface.ClassIdAttribute");
            // Registers every attributed type of this assembly before any message can be looked
            // up.
            Add (Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Constructor to read the unique class id from the default attribute and update it for the object unique Id.
        /// </summary>
        public OpenInterfaceClassMarshaller ()
        {
            // Inheritance is not searched here, so each concrete class needs its own
            // ClassIdAttribute. If it has none, the empty array index throws
            // IndexOutOfRangeException from the constructor.
            ClassIdAttribute attr = (ClassIdAttribute)GetType().GetCustomAttributes(m_oiClassType, false)[0];
            m_classType = attr.ClassId;
        }

        /// <summary>
        /// Virtual method to marshal the object data. Default implementations marshals the object Id and the length.
        /// Sub classes must call this as first line to create common message header and then serailize remaining members.
        /// </summary>
        /// <param name="w">The BinaryWritter</param>
        public virtual void Marshal(BinaryWriter w)
        {
            // The header layout is class id at offset 0 and total length at offset 4, each four
            // bytes little-endian as BinaryWriter writes them. The receiver reads the same
            // offsets.
            w.Write (m_classType);
            w.Write(Size);
        }

        /// <summary>
        /// Virtual Unmarshal method to unmarshal a specific object data.
        /// </summary>
        /// <param name="r">The BinaryReader</param>
        public virtual void Unmarshal (BinaryReader r)
        {
            // Fill in the message in derived classes
        }

        /// <summary>
        /// Instance the message object for specific class Id using the hash table.
        /// </summary>
        /// <param name="classId">Unique class Id.</param>
        /// <param name="expectedLength">Expected length.</param>
        /// <param name="r">The BinaryReader</param>
        public static OpenInterfaceClassMarshaller GetMessage (UInt32 classId, UInt32 expectedLength, BinaryReader r)
        {
            OpenInterfaceClassMarshaller mess = null;
            try
            {
                // An unknown id yields null from the Hashtable, and CreateInstance then throws
                // ArgumentNullException, which is caught below. A registered type that does not
                // derive from this class gives null through "as" and is not unmarshalled.
                mess = Activator.CreateInstance((System.Type)m_classList[classId]) as OpenInterfaceClassMarshaller;
                if (mess != null)
                {                    
                    // The reader is already positioned past the header, so Unmarshal reads only
                    // the payload.
                    mess.Unmarshal(r);
                }
            }
            catch (EndOfStreamException)
            {
                // A payload shorter than Unmarshal expects ends up here. The message is logged and
                // dropped by returning null.
                OpenInterfaceNetClient.LogError(string.Format(CultureInfo.InvariantCulture, "Failed to get message for class 0x{0:X} Endofstream exception.", classId));
                mess = null;
            }
            catch (Exception e)
            {                
                // Every other failure, such as an unknown id or a throwing constructor or
                // Unmarshal, is also logged and turned into a null result for the caller to skip.
                OpenInterfaceNetClient.LogError(string.Format(CultureInfo.InvariantCulture, "Failed to get message for class 0x{0:X}: {1}", classId, e.Message));
                mess = null;
            }
            return mess;
        }

        /// <summary>
        /// Sets a mapping of class ID and assembly objects.
        /// </summary>
        /// <param name="ass">The assemlby containing classes</param>
        public static void Add (Assembly ass)
        {
            foreach( Type t in ass.GetTypes())
            {
                // Unlike the constructor, this lookup includes attributes inherited from base
                // classes.
                foreach (ClassIdAttribute attr in t.GetCustomAttributes (m_oiClassType, true))
                {
                    // The first type registered for an id keeps it. A different type with the same
                    // id is ignored, and re-adding the same type changes nothing. A later Add for
                    // another assembly therefore cannot replace ids already taken.
                    if ( !m_classList.ContainsKey (attr.ClassId) || t == (Type)m_classList[attr.ClassId])
                    {
                        m_classList[attr.ClassId] = t;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a mapping class ID and assembly objects. Also used by OI test suit.
        /// </summary>
        public static void Remove ()
        {
            // This drops every mapping, including those from this assembly. GetMessage then
            // returns null for every id until Add is called again.
            m_classList.Clear (); 
        }
    }

    /// <summary>
    /// Class to define OI constants.
    /// </summary>
    public class OpenInterfaceConstants
    {
        /// <summary>
        ///  Constant to define UNDEFINED_CALLID.
        /// </summary>
        public const UInt32 UNDEFINED_CALLID = 0xffffffff;
    }

    /// <summary>
    /// Structure to define the network change.
    /// </summary>
    public struct TNetworkChangeData
    {
        private String m_localPortId;
        private String m_localSystemName;
        private String m_remotePortId;
        private String m_remoteSystemName;

        /// <summary>
        /// Property for local port Id.
        /// </summary>
        public String LocalPortId
        {
            get { return m_localPortId; }
            set { m_localPortId = value; }
        }

        /// <summary>
        /// Property for local system name.
        /// </summary>
        public String LocalSystemName
        {
            get { return m_localSystemName; }
            set { m_localSystemName = value; }
        }

        /// <summary>
        /// Property for remote port Id.
        /// </summary>
        public String RemotePortId
        {
            get { return m_remotePortId; }
            set { m_remotePortId = value; }
        }

        /// <summary>
        /// Property for remote system name.
        /// </summary>
        public String RemoteSystemName
        {
            get { return m_remoteSystemName; }
            set { m_remoteSystemName = value; }
        }

        /// <summary>
        /// Property to get length of Length fields plus data.
        /// </summary>
        public Int32 Size
        {
            // The strings start as null in a default struct, so Size throws NullReferenceException
            // until all four are set.
            get
            {
                // Twenty bytes of fixed fields plus each string's Length. Strings of 3, 5, 2 and 4
                // characters give 20 + 14 = 34.
                return (2 * 4) + m_localPortId.Length +
                         4 + m_localSystemName.Length +
                         4 + m_remotePortId.Length +
                         4 + m_remoteSystemName.Length;
            }
        }
    }

    /// <summary>
    /// Implementation of EventArgs for Error logging event.
    /// </summary>
    public class OIErrorLoggingEventArgs : EventArgs
    {
        private String m_errorLog;
        
        /// <summary>
        /// Property for error logging event.
        /// </summary>
        public String ErrorLog 
        { 
			get
            {
                return m_errorLog;
            }
        }

        /// <summary>
        /// The constructor to initialize the error log event.
        /// </summary>
        /// <param name="logging">Error log</param>
        public OIErrorLoggingEventArgs(String logging)
        {
            m_errorLog = logging;
        }
    }

    /// <summary>
    /// Implementation of EventArgs for call state change.
    /// </summary>
    public class OICallStateChangedEventArgs : EventArgs
    {
        private UInt32 m_callId = OpenInterfaceConstants.UNDEFINED_CALLID;
        private TOICallState m_callState = TOICallState.OICS_ABORT;

        /// <summary>
        /// Property for CallId. Defined in OpenInterfaceConstants as UNDEFINED_CALLID. 
        /// </summary>
        public UInt32 CallId
        {
            get
            {
                return m_callId;
            }
        }

        /// <summary>
        /// Property to get call state. Defined in TOICallState.
        /// </summary>
        public TOICallState State
        {
            get
            {
                return m_callState;
            }
        }

        /// <summary>
        /// The constructor to initialize call Id and state.
        /// </summary>
        /// <param name="callId">Defined in OpenInterfaceConstants as UNDEFINED_CALLID</param>
        /// <param name="state">Defined in TOICallState.</param>
        public OICallStateChangedEventArgs(UInt32 callId, TOICallState state)
        {
            m_callId = callId;
            m_callState = state;
        }
    }

    /// <summary>
    /// Implementation of EventArgs for resource state event.
    /// </summary>
    public class OIResourceStateEventArgs : EventArgs
    {
        List<String> m_resources;
        UInt32 m_callId = OpenInterfaceConstants.UNDEFINED_CALLID;
        UInt32 m_priority = UInt32.MaxValue;
        TOIResourceState m_state;

        /// <summary>
        /// Property for resources. List of resources.
        /// </summary>
        public List<String> Resources
        {
            get
            {
                return m_resources;
            }
        }

        /// <summary>
        /// Property for CallId. Defined in OpenInterfaceConstants as UNDEFINED_CALLID. 
        /// </summary>
        public UInt32 CallId
        {
            get
            {
                return m_callId;
            }
        }

        /// <summary>
        /// Property for priority. UInt32.MaxValue when undefined.
        /// </summary>
        public UInt32 Priority
        {
            get
            {
                return m_priority;
            }
        }

        /// <summary>
        /// Property for state. Defined in TOIResourceState.
        /// </summary>
        public TOIResourceState State
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// The constructor to initialize resources, callId, priority and state.
        /// </summary>
        /// <param name="res">List of resources</param>
        /// <param name="call">Defined in OpenInterfaceConstants as UNDEFINED_CALLID</param>
        /// <param name="prio">UInt32.MaxValue when undefined</param>
        /// <param name="state">Defined in TOIResourceState.</param>
        public OIResourceStateEventArgs(List<String> res, UInt32 call, UInt32 prio, TOIResourceState state)
        {
            // The list is copied, so later changes to the caller's list do not show in the event.
            // A null list throws ArgumentNullException.
            m_resources = new List<String>(res);
            m_callId = call;
            m_priority = prio;
            m_state = state;
        }
    }

    /// <summary>
    /// Implementation of EventArgs for resource fault state event.
    /// </summary>
    public class OIResourceFaultStateEventArgs : EventArgs
    {
        List<String> m_resources;
        TOIResourceFaultState m_faultState;

        /// <summary>
        /// Property for resources. List of resources.
        /// </summary>
        public List<String> Resources
        {
            get
            {
                return m_resources;
            }
        }

        /// <summary>
        /// Property for Fault state. Defined in TOIResourceFaultState.
        /// </summary>
        public TOIResourceFaultState FaultState
        {
            get
            {
                return m_faultState;
            }
        }

        /// <summary>
        /// The constructor to initialize resources, fault state.
        /// </summary>
        /// <param name="res">List of resources</param>
        /// <param name="faultState">Defined in TOIResourceFaultState</param>
        public OIResourceFaultStateEventArgs(List<String> res, TOIResourceFaultState faultState)
        {
            // The list is copied, so later changes to the caller's list do not show in the event.
            // A null list throws ArgumentNullException.
            m_resources = new List<String>(res);
            m_faultState = faultState;
        }
    }

    /// <summary>
    /// Implementation of EventArgs for BGM routing changed event.
    /// </summary>
    public class OIBgmRoutingChangedEventArgs : EventArgs
    {
        String m_sChannel;
        List<String> m_routing;
        Boolean m_bAdded;

        /// <summary>
        /// Property for BGM channel.
        /// </summary>
        public String Channel
        {
            get
            {
                return m_sChannel;
            }
        }

        /// <summary>
        /// Property for routing. List of routing.
        /// </summary>
        public List<String> Routing
        {
            get
            {
                return m_routing;
            }
        }

        /// <summary>
        /// Property for add/remove. True if added. False if removed.
        /// </summary>
        public Boolean Added
        {
            get
            {
                return m_bAdded;
            }
        }

        /// <summary>
        /// The constructor to initialize channel, routing list and add/remove.
        /// </summary>
        /// <param name="channel">BGM channel.</param>
        /// <param name="routing">BGM routing list.</param>
        /// <param name="added">Has routing been added (true) or removed (false)</param>
        public OIBgmRoutingChangedEventArgs(String channel, List<String> routing, Boolean added)
        {
            m_sChannel = channel;
            // The routing list is copied, so later changes to the caller's list do not show in the
            // event. A null list throws ArgumentNullException.
            m_routing = new List<String>(routing);
            m_bAdded = added;
        }
    }

    /// <summary>
    /// Implementation of EventArgs for volume changed event.
    /// </summary>
    public class OIBgmVolumeChangedEventArgs : EventArgs
    {
        private String m_sRouting = String.Empty;
        private Int32 m_volume = Int32.MaxValue;

        /// <summary>
        /// Property for BGM routing (zone).
        /// </summary>
        public String Routing
        {
            get
            {
                return m_sRouting;
            }
        }

        /// <summary>
        /// Property for BGM volume. Int32.MaxValue when undefined.
        /// </summary>
        public Int32 Volume
        {
            get
            {
                return m_volume;
            }
        }


        /// <summary>
        /// The constructor to initialize routing and volume.
        /// </summary>
        /// <param name="routing">BGM routing (zone).</param>
        /// <param name="volume">BGM volume. Int32.MaxValue when undefined.</param>
        public OIBgmVolumeChangedEventArgs(String routing, Int32 volume)
        {
            m_sRouting = routing;
            m_volume = volume;
        }
    }

    /// <summary>
    /// Implementation of EventArgs for alarm state change.
    /// </summary>
    public class OIAlarmStateChangedEventArgs : EventArgs
    {
        private TOIAlarmType m_type;
        private TOIAlarmState m_state = TOIAlarmState.OIAS_ACKNOWLEDGED;

        /// <summary>
        /// Property to get alarm type. Defined in TOIAlarmType.
        /// </summary>
        public TOIAlarmType Type
        {
            get
            {
                return m_type;
            }
        }

        /// <summary>
        /// Property to get alarm state. Defined in TOIAlarmState.
        /// </summary>
        public TOIAlarmState State
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// The constructor to initialize alarm type and state.
        /// </summary>
        /// <param name="type">Defined in TOIAlarmType.</param>
        /// <param name="state">Defined in TOIAlarmState</param>
        public OIAlarmStateChangedEventArgs(TOIAlarmType type, TOIAlarmState state)
        {
            m_type = type;
            m_state = state;
        }
    }

    /// <summary>
    /// Implementation of EventArgs for diagnostic event change.
    /// </summary>
    public class OIDiagEventEventArgs : EventArgs
    {
        private TOIActionType m_actionType;
        private DiagEvent m_diagEvent;

        /// <summary>
        /// Property to get the action.
        /// </summary>
        public TOIActionType ActionType
        {
            get
            {
                return m_actionType;
            }
        }

        /// <summary>
        /// Property to get the diag event.
        /// </summary>
        public DiagEvent Event
        {
            get
            {
                return m_diagEvent;
            }
        }

        /// <summary>
        /// The constructor to initialize action and diag event.
        /// </summary>
        /// <param name="action">See <see cref="TOIActionType"/></param>
        /// <param name="cDE">The diag event.</param>
        public OIDiagEventEventArgs(TOIActionType action, DiagEvent cDE)
        {
            m_actionType = action;
            m_diagEvent = cDE;
        }
    }

    /// <summary>
    /// Implementation of EventArgs for unit count change.
    /// </summary>
    public class OIUnitCountChangedEventArgs : EventArgs
    {
        private UInt32 m_unitCount;

        /// <summary>
        /// Property to get the unit count.
        /// </summary>
        public UInt32 UnitCount
        {
            get
            {
                return m_unitCount;
            }
        }

        /// <summary>
        /// The constructor to initialize unit count.
        /// </summary>
        /// <param name="unitCount">The unit count.</param>
        public OIUnitCountChangedEventArgs(UInt32 unitCount)
        {
            m_unitCount = unitCount;
        }
    }

    /// <summary>
    /// Implementation of EventArgs for virtual control input state changed event.
    /// </summary>
    public class OIVirtualControlInputStateChangedEventArgs : EventArgs
    {
        private String m_sVirtualControlInputs = String.Empty;
        private TOIVirtualControlInputState m_virtualControlInputState;

        /// <summary>
        /// Property for virtual control input.
        /// </summary>
        public String VirtualControlInputs
        {
            get
            {
                return m_sVirtualControlInputs;
            }
        }

        /// <summary>
        /// Property for virtaul control input state. Defined in TOIVirtualControlInputState.
        /// </summary>
        public TOIVirtualControlInputState State
        {
            get
            {
                return m_virtualControlInputState;
            }
        }

        /// <summary>
        /// The constructor to initialize virtual control input and state.
        /// </summary>
        /// <param name="sVCI">Virtual control input that changed.</param>
        /// <param name="state">See TOIVirtualControlInputState</param>
        public OIVirtualControlInputStateChangedEventArgs(String sVCI, TOIVirtualControlInputState state)
        {
            m_sVirtualControlInputs = sVCI;
            m_virtualControlInputState = state;
        }
    }
}
