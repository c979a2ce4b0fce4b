using System;

namespace Ixdalin.PRAESENSA.OpenInterface
{

    #region ClassIdAttribute definition
    /// <summary>
    /// Valid class Ids for open interface objects.<br />
    /// Used in derived classes whose instances are transfered over the open interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ClassIdAttribute : Attribute {
        /// <summary>
        /// Stores the ClassId value [read-only] <br />
        /// Note: this is private to hide it from doxygen (as doxygen then assumes that the specified get is also attached to this field).
        /// Hence, the value is actually get within the specified get-function
        /// </summary>
        private UInt32 m_classId;
        /// <summary>
        /// Return valid Class Ids as type ::UInt32
        /// </summary>
        public UInt32 ClassId { get { return m_classId; } }
        /// <summary>
        /// Constructor used by attribute.
        /// </summary>
        /// <param name="classId">Parameter of attribute.</param>
        public ClassIdAttribute(UInt32 classId) { m_classId = classId; }
    }

    #endregion
}
