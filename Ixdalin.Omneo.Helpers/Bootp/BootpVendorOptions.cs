/*
 * Holds a message's 64-byte vendor area: a 4-byte magic cookie, a sequence of options and an End
 * option, padded with zeros. Unmarshal fills the list from the wire. Marshal writes the cookie,
 * the options and End, then pads to 64 bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;

namespace Ixdalin.Omneo.Helpers.Bootp
{
    public class BootpVendorOptions
    {
        #region Constants

        private const int VENDOR_BYTES_LENGTH = 64;
        /// <summary>
        /// 64 zero bytes shared by all messages, written when a message has no options.
        /// </summary>
        internal static readonly byte[] EMPTY_OPTIONS = new byte[VENDOR_BYTES_LENGTH];

        #endregion Constants

        #region Class members
        
        /// <summary>
        /// Kept in the order added or read, and Marshal writes them in that order.
        /// </summary>
        private List<BootpOption> m_options = new List<BootpOption>();
        private long m_magicCookie;

        #endregion Class members

        #region Properties

        public bool IsEmpty {
	        get { return (m_magicCookie == 0) && (m_options.Count > 0); }
        }

        public long MagicCookie {
            get { return m_magicCookie; }
	    }

	    /// <summary>
	    /// A read-only view over the live list, so options added later also appear in a view
	    /// returned earlier.
	    /// </summary>
	    public ReadOnlyCollection<BootpOption> Options {
		    get { return new ReadOnlyCollection<BootpOption>(m_options); }
	    }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Used by BootpMessage.Unmarshal, which then fills the cookie and options.
        /// </summary>
        internal BootpVendorOptions()
        {
        }

        public BootpVendorOptions(long magicCookie)
        {
            m_magicCookie = magicCookie;
        }

        #endregion Constructors

        #region Instance methods (public)

        public void AddOption(BootpOption option)
        {
            if (option != null)
            {
                m_options.Add(option);
            }
        }
        #endregion Instance methods (public)

        #region Instance methods (internal)

        /// <summary>
        /// A zero cookie ends parsing with no options. Otherwise options are read until End; pad
        /// options (id 0) and null results are skipped but do not stop the loop. Data without an
        /// End therefore runs into EndOfStreamException, which BootpMessage.Unmarshal absorbs.
        /// </summary>
        internal virtual void Unmarshal(BinaryReader r)
        {
            m_magicCookie = r.ReadUInt32();
            if (m_magicCookie != 0)
            {
                BootpOption option = null;
                do
                {
                    option = BootpOption.Create(r);
                    if ((option != null) && (option.Option != 0) && (option.Option != BootpOption.OptionId.End))
                    {
                        m_options.Add(option);
                    }
                } while ((option == null) || (option.Option != BootpOption.OptionId.End));
            }
        }

        /// <summary>
        /// The cookie, every option and End must fit in 64 bytes. For example, one option of Size 3
        /// gives 4 + 3 + 1 = 8 bytes written, which leaves 56 bytes of fill.
        /// </summary>
        internal virtual void Marshal(BinaryWriter w)
        {
            if (this.IsEmpty)
            {
                w.Write(EMPTY_OPTIONS);
            }
            else
            {
                int bytesWritten = 0;
                w.Write((uint)m_magicCookie);
                bytesWritten += 4;

                foreach (BootpOption option in m_options)
                {
                    option.Marshal(w);
                    bytesWritten += option.Size;
                }

                // Add BOOTP specific 'end' option.
                BootpEndOption end = new BootpEndOption();
                end.Marshal(w);
                bytesWritten += end.Size;

                // Fill the rest.
                byte[] fill = new byte[VENDOR_BYTES_LENGTH - bytesWritten];
                System.Array.Clear(fill, 0, fill.Length);
                w.Write(fill);
            }
        }

        #endregion Instance methods (internal)
    }
}
