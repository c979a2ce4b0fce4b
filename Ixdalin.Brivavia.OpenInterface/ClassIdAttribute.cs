using System;
namespace Ixdalin.Brivavia.OpenInterface
{
    /// <summary>
    /// The class id attribute defines the class id that is passed to the marshaller
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ClassIdAttribute : Attribute
    {
        /// <summary>
        /// The classId of the class to which the attribute is applied.
        /// </summary>
        private UInt32 m_classId;

        /// <summary>
        /// Gets the class id.
        /// </summary>
        /// <value>
        /// The class id.
        /// </value>
        public UInt32 ClassId
        {
            get { return m_classId; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ClassIdAttribute"/> class and sets the classId.
        /// </summary>
        /// <param name="classId">The class id <see cref="ClassId"/>.</param>
        public ClassIdAttribute(UInt32 classId)
        {
            // Inherited is true, so a subclass without its own attribute can still be found
            // carrying its base class's id. AllowMultiple is false, so each class carries one id.
            m_classId = classId;
        }
    }
}
