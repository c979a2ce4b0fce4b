namespace Ixdalin.MosquittoAdmin.Dynsec
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Defines the <see cref="DynsecException" />.
    /// </summary>
    [Serializable]
    public class DynsecException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DynsecException"/> class.
        /// </summary>
        public DynsecException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynsecException"/> class.
        /// </summary>
        /// <param name="message">Additional info for exception.</param>
        public DynsecException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynsecException"/> class.
        /// </summary>
        /// <param name="message">Additional info for exception.</param>
        /// <param name="inner">The inner exception.</param>
        public DynsecException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynsecException"/> class.
        /// </summary>
        /// <param name="info">The object data.</param>
        /// <param name="context">The context data.</param>
        protected DynsecException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
