namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    #endregion

    /// <summary>
    /// The key information class.
    /// </summary>
    public class KeyInformation
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the id of the key
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Gets or sets the key's category
        /// </summary>
        public KeyCategory category { get; set; }

        /// <summary>
        /// Gets or sets the key's type
        /// </summary>
        public KeyType type { get; set; }

        /// <summary>
        /// Gets or sets the key's algorithm
        /// </summary>
        public string algorithm { get; set; }

        /// <summary>
        /// Gets or sets the key's length
        /// </summary>
        public int length { get; set; }

        /// <summary>
        /// Gets or sets the name of the key
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the key's state
        /// </summary>
        public KeyState state { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the key is located inside the HSM (hardware security module)
        /// </summary>
        public bool hsm { get; set; }
        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyInformation"/> class.
        /// </summary>
        public KeyInformation()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyInformation"/> class.
        /// </summary>
        /// <param name="id">The id of the key.</param>
        /// <param name="category">The category of the key.</param>
        /// <param name="type">The type of the key.</param>
        /// <param name="algorithm">The algorithm of the key.</param>
        /// <param name="length">The length of the key.</param>
        /// <param name="name">The name of the key.</param>
        /// <param name="state">The state of the key.</param>
        /// <param name="hsm">The indictor if the key is located inside the HSM (hardware security module).</param>
        public KeyInformation(string id, KeyCategory category, KeyType type, string algorithm, int length, string name, KeyState state, bool hsm)
        {
            // Values are stored unchecked. length is an int with no range check, and name and
            // algorithm may be null.
            this.id = id;
            this.category = category;
            this.type = type;
            this.algorithm = algorithm;
            this.length = length;
            this.name = name;
            this.state = state;
            this.hsm = hsm;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Parses a JSON string and returns an instance of a list with KeyInformations
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A KeyInformation collection instance</returns>
        public static IList<KeyInformation> ParseList(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for any of the
            // three caught exceptions. An empty JSON array gives an empty list, not null.
            IList<KeyInformation> keys = null;

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // The shared options let enum-typed members arrive as camelCase names or as
                    // integers. One item with an unconvertible value makes the whole result null.
                    // Keys are matched case-sensitively, so they must be spelled exactly like the
                    // properties.
                    keys = JsonSerializer.Deserialize<IList<KeyInformation>>(json, JSON_SERIALIZATER_OPTIONS);

                    if (keys != null)
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateInformation.ParseList: {0} keys", keys.Count);
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateInformation.ParseList null == keys");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateInformation.ParseList JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateInformation.ParseList ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateInformation.ParseList InvalidOperationException");
                    }
                }
            }

            return keys;
        }
        #endregion

        #region Private fields

        /// <summary>
        /// The parser options (to allow string enums)
        /// </summary>
        private static readonly JsonSerializerOptions JSON_SERIALIZATER_OPTIONS = new JsonSerializerOptions
        {
            Converters =
                {
                    new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true),
                },
        };

        #endregion
    }
}
