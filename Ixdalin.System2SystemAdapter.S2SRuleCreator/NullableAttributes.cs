/*
 * Defines two internal attributes in System.Runtime.CompilerServices that carry nullability
 * information as byte flags. One is for individual members and parameters, the other for a whole
 * type or method context.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag is wrapped in a one-element array, so readers always see NullableFlags as
        /// an array.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            NullableFlags = new[] { flag };
        }

        /// <summary>
        /// The array reference is stored as given.
        /// </summary>
        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }
    }

    [AttributeUsage(
       AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Delegate | AttributeTargets.Method | AttributeTargets.Interface,
       AllowMultiple = false,
       Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }
}
