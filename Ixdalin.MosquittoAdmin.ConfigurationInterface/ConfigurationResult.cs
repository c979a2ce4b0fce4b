/*
 * Result codes for the user-changing service operations. The last three have no EnumMember, so
 * they stay out of the data contract; the proxy supplies RequestFailed and UnableToParseResponse
 * itself.
 */
using System.Runtime.Serialization;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface;

[DataContract]
public enum ConfigurationResult
{
    [EnumMember] Ok,
    [EnumMember] UnknownEntity,
    [EnumMember] EmptyName,
    [EnumMember] DuplicateName,
    [EnumMember] EmptyPassword,
    [EnumMember] InvalidMqttTopic,
    [EnumMember] NoAccessDefined,
    [EnumMember] AlreadyLocked,
    [EnumMember] NotLocked,
    [EnumMember] UnknownProcessingError,
    [EnumMember] UserHasActiveConnections,
    RequestFailed,
    TimeOut,
    UnableToParseResponse
}
