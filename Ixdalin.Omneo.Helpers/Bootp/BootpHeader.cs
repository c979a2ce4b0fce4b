using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace Ixdalin.Omneo.Helpers.Bootp
{
	/// <summary>
	/// Abstract class for each bootp option
	/// </summary>
	public abstract class BootpOption
	{
		/// <summary>
		/// Enumeratin of the possible option id's
		/// </summary>
		/// <remarks>
		/// https://www.iana.org/assignments/bootp-dhcp-parameters/bootp-dhcp-parameters.xml
		/// </remarks>
		public enum OptionId
		{
			Pad					= 0x00,

			Router				= 0x03,
			HostName			= 0x0C,	
			BootFileSize		= 0x0D,
			RootPath			= 0x11,

			RequestedIPAddress	= 0x32,
			DHCPMessageType		= 0x35,
			ParameterRequestList = 0x37,
			MaximumDHCPMessageSize = 0x39,
			End					= 0xFF,
		}

		/// <summary>
		/// Option id accessor
		/// </summary>
		public OptionId Option
		{
			get { return m_option; }
		}

		private OptionId m_option;

		/// <summary>
		/// Basic ctor for this structure
		/// </summary>
		/// <param name="option">The option this object represetns</param>
		protected BootpOption( OptionId option )
		{
			m_option = option;
		}

		/// <summary>
		/// Factory method for creating the option based off the next byte in the binary reader
		/// </summary>
		/// <param name="r">The binary reader source of the bootp option</param>
		/// <returns>The newly created, unmarshaled, BootpOption</returns>
		internal static BootpOption Create( BinaryReader r )
		{
			BootpOption option = null;

			// Any byte value 0..255 converts to OptionId without a check. Values with no case
			// below fall through to default.
			OptionId id = (OptionId)r.ReadByte();

			switch ( id )
			{
				case OptionId.Pad:
					// Pad and End carry no length byte or payload, so their Size stays at 1.
					option = new BootpPadOption();
					break;
				case OptionId.HostName:
					option = new BootpHostNameOption();
					break;
 				case OptionId.RequestedIPAddress:
 					option = new BootpRequestedIPAddressOption();
 					break;
				case OptionId.DHCPMessageType:
					option = new BootpDHCPMessageTypeOption();
					break;
				case OptionId.ParameterRequestList:
					option = new BootpParameterRequestListOption();
					break;
				case OptionId.MaximumDHCPMessageSize:
					option = new BootpMaximumDHCPMessageSizeOption();
					break;
				case OptionId.End:
					option = new BootpEndOption();
					break;
				default:
					string onMessage = string.Format( CultureInfo.InvariantCulture, "Unsupported BootP option read: {0}. Option ignored.", id );
					OmneoHelpersLogger.LogWarning( onMessage );
					// For an unknown id, the next byte is taken as the payload length and that
					// many bytes are skipped. This keeps the reader on the start of the following
					// option. No object is built, so the caller gets null for this option.
					r.ReadBytes(r.ReadByte());
					break;
			}

			// Only the id byte has been consumed so far. Each Unmarshal override reads the length
			// byte, if the option has one, and then its payload.
			if (option != null)
			{
				option.Unmarshal(r);
			}

			return option;
		}

		/// <summary>
		/// Helper function to unmarshal the base option.
		/// </summary>
		/// <param name="r">The binary reader with the options binary data properly read</param>
		internal virtual void Unmarshal( BinaryReader r )
		{
			// Nothing to do, the option has already been read in the factory method
		}

		/// <summary>
		/// Helper source to marshal the base option.
		/// </summary>
		/// <param name="w">The binary writer to write the option to</param>
		internal virtual void Marshal( BinaryWriter w )
		{
			// Every option begins with its one-byte id. Overrides append the length byte and
			// payload after it, so base.Marshal must be called first.
			w.Write( (byte)Option );
		}

		/// <summary>
		/// Accessor for the total size in bytes of the option (option id + lenth byte + length)
		/// </summary>
		internal virtual int Size { get { return 1; } }
	}

	/// <summary>
	/// The BootpPad option class.
	/// </summary>
	internal sealed class BootpPadOption : BootpOption
	{
		internal BootpPadOption() : base( OptionId.Pad )
		{
		}
	}

	/// <summary>
	/// The BootpEnd option class.
	/// </summary>
	internal sealed class BootpEndOption : BootpOption
	{
		internal BootpEndOption() : base( OptionId.End )
		{
		}
	}

	/// <summary>
	/// Base class for any option that has a length field
	/// </summary>
	public abstract class BootpLengthOption : BootpOption
	{
		private byte	m_length;

		/// <summary>
		/// The accessor for the length of the variable length raw data.
		/// </summary>
		protected byte Length { get { return m_length; } }

		/// <summary>
		/// Ctor used during the factory method for this option.  Used to construct the empty option so that
		/// Unmarshal can be called.
		/// </summary>
		/// <param name="option">The option this represents</param>
		protected BootpLengthOption( OptionId option ) : base( option )
		{
			
		}

		/// <summary>
		/// Main ctor for this option
		/// </summary>
		/// <param name="option">The option this represents</param>
		/// <param name="length">The length of the raw data</param>
		protected BootpLengthOption( OptionId option, byte length ) : base( option )
		{
			m_length = length;
		}

		/// <summary>
		/// Helper function to unmarshal the base BootpLengthOption.
		/// </summary>
		/// <param name="r">The binary reader with the options binary data properly read</param>
		internal override void Unmarshal( BinaryReader r )
		{
			base.Unmarshal(r);
			// The length byte directly follows the id. Subclasses read their payload after this
			// call, so base.Unmarshal must run first in every override.
			m_length = r.ReadByte();
		}

		/// <summary>
		/// Helper source to marshal the base BootpLengthOption.
		/// </summary>
		/// <param name="w">The binary writer to write the option to</param>
		internal override void Marshal(BinaryWriter w)
		{
			base.Marshal(w);
			w.Write(m_length);
		}

		/// <summary>
		/// Accessor for the total size in bytes of the option (option id + lenth byte + length)
		/// </summary>
		internal sealed override int Size
		{
			get
			{
				// Wire size is id byte + length byte + payload. For example, host name "abc" gives
				// 1 + 1 + 3 = 5.
				return base.Size + 1 + m_length;
			}
		}
	}

	/// <summary>
	/// Bootp option to handle the client hostname
	/// </summary>
	public sealed class BootpHostNameOption : BootpLengthOption
	{
		private string m_hostName;

		/// <summary>
		/// Accessor for the hostname of this option
		/// </summary>
		public string HostName
		{
			get { return m_hostName; }
		}

		/// <summary>
		/// Ctor used during the factory method for this option.  Used to construct the empty option so that
		/// Unmarshal can be called.
		/// </summary>
		internal BootpHostNameOption() : base( OptionId.HostName )
		{
		}

		/// <summary>
		/// Main ctor for this option
		/// </summary>
		/// <param name="hostName">The client host name</param>
		public BootpHostNameOption( string hostName) : base( OptionId.HostName, (hostName != null) ? (byte)hostName.Length : (byte)0 )
		{
			// The base initializer has already run when this check is reached. A null name gave
			// length 0 there instead of throwing, and is rejected here.
			if ( string.IsNullOrEmpty( hostName ) )
			{
				throw new ArgumentException( "Host name should be at least 1 byte in length", "hostName" );
			}
			m_hostName = hostName;
		}

		/// <summary>
		/// Helper function to unmarshal the base option.
		/// </summary>
		/// <param name="r">The binary reader with the options binary data properly read</param>
		internal override void Unmarshal(BinaryReader r)
		{
			base.Unmarshal(r);
			// Exactly Length bytes are read. ASCII decoding turns any byte above 0x7F into '?'.
			byte[] hostNameData = r.ReadBytes(Length);
			m_hostName = System.Text.Encoding.ASCII.GetString(hostNameData);
		}

		/// <summary>
		/// Helper source to marshal the base option.
		/// </summary>
		/// <param name="w">The binary writer to write the option to</param>
		internal override void Marshal( BinaryWriter w )
		{
			base.Marshal(w);
			// ASCII encoding yields one byte per character, so the payload size matches the Length
			// taken from hostName.Length.
			byte[] data = System.Text.Encoding.ASCII.GetBytes( m_hostName );
			w.Write( data );
		}
	}

	/// <summary>
	/// Bootp option for containing the bootp message type
	/// </summary>
	public sealed class BootpDHCPMessageTypeOption : BootpLengthOption
	{
		/// <summary>
		/// The BootpMessageType enumeration
		/// </summary>
		/// <remarks>
		/// https://www.iana.org/assignments/bootp-dhcp-parameters/bootp-dhcp-parameters.xary
		/// </remarks>
		public enum MessageType
		{
			Unknown			= 0,
			DhcpDiscover	= 1,
			DhcpOffer		= 2,
			DhcpRequest		= 3,
			DhcpDecline		= 4,
			DhcpAck			= 5,
			DhcpNak			= 6,
			DhcpRelease		= 7,
			DhcpInform		= 8,
		}

		private MessageType m_type;

		/// <summary>
		/// Accessor for the bootp message type
		/// </summary>
		public MessageType Type
		{
			get { return m_type; }
		}

		/// <summary>
		/// Ctor used during the factory method for this option.  Used to construct the empty option so that
		/// Unmarshal can be called.
		/// </summary>
		internal BootpDHCPMessageTypeOption() : base( OptionId.DHCPMessageType )
		{
		}

		/// <summary>
		/// Main ctor for this option
		/// </summary>
		/// <param name="type">The message type</param>
		public BootpDHCPMessageTypeOption( MessageType type ) : base( OptionId.DHCPMessageType, 1 )
		{
			m_type = type;
		}

		/// <summary>
		/// Helper function to unmarshal the base option.
		/// </summary>
		/// <param name="r">The binary reader with the options binary data properly read</param>
		internal override void Unmarshal( BinaryReader r )
		{
			base.Unmarshal(r);
			// The byte is cast without a range check, so values outside 0..8 are kept as plain
			// numeric MessageType values.
			m_type = (MessageType)r.ReadByte();
		}

		/// <summary>
		/// Helper source to marshal the base option.
		/// </summary>
		/// <param name="w">The binary writer to write the option to</param>
		internal override void Marshal(BinaryWriter w)
		{
			base.Marshal(w);
			w.Write((byte)m_type);
		}
	}

	/// <summary>
	/// Bootp option for containing the bootp parameter request list
	/// </summary>
	public sealed class BootpParameterRequestListOption : BootpLengthOption
	{
		/// <summary>
		/// Internal storage for the parameter request list
		/// </summary>
		private System.Collections.Generic.List<OptionId> m_parameters;

		/// <summary>
		/// Accessor for the list of parameter requests
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<OptionId> Parameters
		{
			// Each call returns a new read-only wrapper over the stored list. Callers cannot
			// modify the list through it.
			get { return new System.Collections.ObjectModel.ReadOnlyCollection<OptionId>( m_parameters ); }
		}

		/// <summary>
		/// Ctor used during the factory method for this option.  Used to construct the empty option so that
		/// Unmarshal can be called.
		/// </summary>
		internal BootpParameterRequestListOption() : base(OptionId.ParameterRequestList)
		{
			// This constructor must create the list because Unmarshal appends to it rather than
			// replacing it.
			m_parameters = new System.Collections.Generic.List<OptionId>();
		}

		/// <summary>
		///  Main ctor for this option
		/// </summary>
		/// <param name="parameters">The list of parameters the bootp client is requesting</param>
		public BootpParameterRequestListOption(System.Collections.Generic.ICollection<OptionId> parameters) : base(OptionId.ParameterRequestList, (parameters != null) ? (byte)parameters.Count : (byte)0)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}
			// The caller's collection is copied. Later changes to it then cannot make the list
			// differ from the Length fixed in the base constructor.
			m_parameters = new System.Collections.Generic.List<OptionId>(parameters);
		}

		/// <summary>
		/// Helper function to unmarshal the base option.
		/// </summary>
		/// <param name="r">The binary reader with the options binary data properly read</param>
		internal override void Unmarshal( BinaryReader r )
		{
			base.Unmarshal(r);
			foreach ( byte b in r.ReadBytes( Length ) )
			{
				// Each payload byte is one requested option id. Ids with no enum member are kept
				// as numeric values.
				m_parameters.Add( (OptionId)b );
			}
		}

		/// <summary>
		/// Helper source to marshal the base option.
		/// </summary>
		/// <param name="w">The binary writer to write the option to</param>
		internal override void Marshal( BinaryWriter w )
		{
			base.Marshal(w);
			foreach ( OptionId id in m_parameters )
			{
				w.Write( (byte)id );
			}
		}
	}

	/// <summary>
	/// Bootp option for containing the bootp max message size
	/// </summary>
	public sealed class BootpMaximumDHCPMessageSizeOption : BootpLengthOption
	{
		/// <summary>
		/// Internal storage for the max message size
		/// </summary>
		private int m_maxSize;

		/// <summary>
		/// Accessor for the max message size
		/// </summary>
		public int MaximumSize
		{
			get { return m_maxSize; }
		}

		/// <summary>
		///  Ctor used during the factory method for this option.  Used to construct the empty option so that
		///  Unmarshal can be called.
		/// </summary>
		internal BootpMaximumDHCPMessageSizeOption() : base( OptionId.MaximumDHCPMessageSize )
		{
		}

		/// <summary>
		///  Main ctor for this option
		/// </summary>
		/// <param name="maxSize"></param>
		public BootpMaximumDHCPMessageSizeOption( int maxSize ) : base( OptionId.MaximumDHCPMessageSize, 2 )
		{
			m_maxSize = maxSize;
		}

		/// <summary>
		/// Helper function to unmarshal the base option.
		/// </summary>
		/// <param name="r">The binary reader with the options binary data properly read</param>
		internal override void Unmarshal( BinaryReader r )
		{
			base.Unmarshal(r);
			// The payload is always read as two bytes, giving a value in 0..65535.
			m_maxSize = r.ReadUInt16();
		}

		/// <summary>
		/// Helper source to marshal the base option.
		/// </summary>
		/// <param name="w">The binary writer to write the option to</param>
		internal override void Marshal( BinaryWriter w )
		{
			base.Marshal(w);
			// Only the low 16 bits are written. For example, 70000 is written as 4464.
			w.Write( (ushort)m_maxSize );
		}
	}

	/// <summary>
	/// Bootp option for containing the bootp requested IP address
	/// </summary>
	public sealed class BootpRequestedIPAddressOption : BootpLengthOption
	{
		/// <summary>
		/// Internal storage for the requested IP address
		/// </summary>
		private System.Net.IPAddress m_address;

		/// <summary>
		/// Accessor for the requested IP address
		/// </summary>
		public System.Net.IPAddress RequestedAddress
		{
			get { return m_address; }
		}
		
		/// <summary>
		/// Ctor used during the factory method for this option.  Used to construct the empty option so that
		/// Unmarshal can be called.
		/// </summary>
		internal BootpRequestedIPAddressOption() : base( OptionId.RequestedIPAddress )
		{
		}

		/// <summary>
		///  Main ctor for this option
		/// </summary>
		/// <param name="address">The requested IP address</param>
		public BootpRequestedIPAddressOption( System.Net.IPAddress address ) : base( OptionId.RequestedIPAddress, 4 )
		{
			// Only IPv4 is accepted because the length byte is fixed at 4. Marshal writes
			// GetAddressBytes unchanged, which must therefore be 4 bytes long.
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			else if ( address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork )
			{
				throw new ArgumentOutOfRangeException( "address", "Only address family InterNetwork supported" );
			}

			m_address = address;
		}

		/// <summary>
		/// Helper function to unmarshal the base option.
		/// </summary>
		/// <param name="r">The binary reader with the options binary data properly read</param>
		internal override void Unmarshal( BinaryReader r )
		{
			base.Unmarshal( r );
			// Four bytes are always read, whatever Length says, so the result is an IPv4 address.
			byte[] address = r.ReadBytes( 4 );
			m_address = new System.Net.IPAddress( address );
		}

		/// <summary>
		/// Helper source to marshal the base option.
		/// </summary>
		/// <param name="w">The binary writer to write the option to</param>
		internal override void Marshal( BinaryWriter w )
		{
			base.Marshal(w);
			w.Write( m_address.GetAddressBytes() );
		}
	}
}
