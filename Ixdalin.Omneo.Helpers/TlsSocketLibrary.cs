/*
 * Keeps an obsolete, empty type: GetDefaultLibrary returns a new instance on each call through the
 * private constructor, and Initialized always reports true.
 */
using System;

namespace Ixdalin.Omneo.Helpers
{
    [Obsolete("Use Oca.Ocf.OcaCommandHandlerController to connect to devices instead. Implementation is made empty.")]
    public class TlsSocketLibrary
    {
        public static TlsSocketLibrary GetDefaultLibrary()
        {
            return new TlsSocketLibrary();
        }

        private TlsSocketLibrary() { }

        public bool Initialized
        {
            get
            {
                return true;
            }
        }
    }
}
