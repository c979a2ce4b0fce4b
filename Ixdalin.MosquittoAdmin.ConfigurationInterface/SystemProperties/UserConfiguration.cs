/*
 * Data contract for one broker user: the inherited id and name plus password, MQTT topic, subtopic
 * flag, and read and write flags. Topics that begin with "Ext/" count as remote, and any other
 * topic makes IsLocalHostUser true. IsMqttTopicValid combines a byte limit, the local or remote
 * rule and the topic pattern.
 */
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;

[DataContract]
public class UserConfiguration : BaseEntity
{
    public const string VALID_REMOTE_MQTT_TOPIC_ROOT = "Ext/";
    private const int MQTT_TOPIC_MAX_BYTE_LENGTH = 65536;

    /// <summary>
    /// Matches one or more non-empty levels joined by single slashes, with no '#', '+' or '*' in
    /// any level. "Ext/room/temp" passes, while "Ext//temp", "Ext/+" and "Ext/" fail.
    /// </summary>
    public static readonly Regex MQTT_TOPIC_REGEX = new("^[^#\\/+\\*]+(\\/[^#\\/+\\*]+)*$", RegexOptions.Singleline);

    private string m_password;
    private string m_mqttTopic;
    private bool m_includeSubTopics;
    private bool m_readAccess;
    private bool m_writeAccess;

    /// <summary>
    /// Leaves the strings null and the flags false until the properties are set.
    /// </summary>
    public UserConfiguration()
    {
    }

    public UserConfiguration(int? id, string userName, string password,
                             string mqttTopic, bool includeSubTopics, bool readAccess, bool writeAccess)
        : base(id, userName)
    {
        m_password = password;
        m_mqttTopic = mqttTopic;
        m_includeSubTopics = includeSubTopics;
        m_readAccess = readAccess;
        m_writeAccess = writeAccess;
    }

    [DataMember]
    public string password
    {
        get => m_password;
        set => m_password = value;
    }

    [DataMember]
    public string mqttTopic
    {
        get => m_mqttTopic;
        set => m_mqttTopic = value;
    }

    [DataMember]
    public bool includeSubTopics
    {
        get => m_includeSubTopics;
        set => m_includeSubTopics = value;
    }

    [DataMember]
    public bool readAccess
    {
        get => m_readAccess;
        set => m_readAccess = value;
    }

    [DataMember]
    public bool writeAccess
    {
        get => m_writeAccess;
        set => m_writeAccess = value;
    }

    [IgnoreDataMember]
    public bool IsLocalHostUser => !mqttTopic.StartsWith(VALID_REMOTE_MQTT_TOPIC_ROOT, StringComparison.Ordinal);

    public bool IsMqttTopicValid(bool isLocal)
    {
        if (mqttTopic is null)
        {
            return false;
        }
        // With includeSubTopics the allowed UTF-8 size drops by two bytes, to 65534 instead of
        // 65536.
        if (Encoding.UTF8.GetByteCount(mqttTopic) > (includeSubTopics ? (MQTT_TOPIC_MAX_BYTE_LENGTH - 2) : MQTT_TOPIC_MAX_BYTE_LENGTH))
        {
            return false;
        }
        // A remote user needs a non-empty topic under "Ext/".
        if (!isLocal && (string.IsNullOrEmpty(mqttTopic) || IsLocalHostUser))
        {
            return false;
        }
        // An empty topic passes only with includeSubTopics, and after the check above only for a
        // local user. For example, isLocal true with topic "" and includeSubTopics false fails the
        // pattern.
        return (string.IsNullOrEmpty(mqttTopic) && includeSubTopics) || MQTT_TOPIC_REGEX.Match(mqttTopic).Success;
    }
}
