/*
 * Describes one release by version and location text and parses it from a JSON object, returning
 * null and logging on empty input or on caught deserialization errors.
 */
namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Text.Json;

    public class Release
    {
        public Release()
        { }

        public Release(string version, string location)
        {
            this.version = version;
            this.location = location;
        }

        /// <summary>
        /// default! only silences nullable warnings; a JSON object missing version leaves it null
        /// at run time.
        /// </summary>
        public string version { get; set; } = default!;

        public string location { get; set; } = default!;

        public static Release? Parse(string json, ILogging? logger)
        {
            Release? release = null;
            // Null or empty text returns null without calling the deserializer.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    release = JsonSerializer.Deserialize<Release?>(json);
                    if (null != release)
                    {
                        logger?.LogDebug("Release.Parse: {0} {1}", release.version, release.location);
                    }
                    else
                    {
                        logger?.LogDebug("Release.Parse null == release");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("Release.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("Release.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("Release.Parse InvalidOperationException");
                }
            }
            return release;
        }
    }
}
