/*
 * Maps package descriptions from JSON to Package objects, singly or as a top-level array, with
 * nested Release objects for the installed release or the offered releases. Both parse methods
 * share one options instance whose enum converter reads the type field from camelCase names or
 * plain integers. Deserialization failures are logged and turned into null. The full constructor
 * ties required, enabled, release and releases to the installed flag, but parsing goes through the
 * parameterless constructor and setters, so parsed packages carry whatever the JSON holds.
 */
namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Package class structure
    /// </summary>
    public class Package
    {
        /// <summary>
        /// Static and readonly so Parse and ParseList reuse one configured instance; without the
        /// converter, System.Text.Json reads enum properties only from numbers and a name string
        /// throws JsonException. The true argument keeps integer values accepted too.
        /// </summary>
        private static readonly JsonSerializerOptions JSON_SERIALIZATER_OPTIONS = new()
        {
            Converters =
            {
                new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true)
            }
        };

        /// <summary>
        /// Used by the deserializer; leaves the non-nullable strings null until they are set.
        /// </summary>
        public Package()
        { }

        public Package(string id, string name, string? description, string? summary, string icon, string vendor, string link, PackageType type, bool installed,
                       string? title, string? appType, bool required, bool enabled, Release? release, IList<Release>? releases)
        {
            this.id = id;
            this.name = name;
            this.description = description;
            this.summary = summary;
            this.icon = icon;
            this.vendor = vendor;
            this.link = link;
            this.type = type;
            this.installed = installed;
            this.title = title;
            this.appType = appType;
            // Installed packages keep required, enabled and release and drop the release list;
            // packages not installed get required and enabled forced to false and release null,
            // but keep releases. For example, installed false with required true and two releases
            // gives required false, release null and both releases.
            this.required = installed ? required : false;
            this.enabled = installed ? enabled : false;
            this.release = installed ? release : null;
            this.releases = installed ? null : releases;
        }

        /// <summary>
        /// default! only silences nullable warnings; a JSON document without id leaves it null at
        /// run time despite the non-nullable type.
        /// </summary>
        public string id { get; set; } = default!;

        public string name { get; set; } = default!;

        public string? description { get; set; }

        public string? summary { get; set; }

        public string icon { get; set; } = default!;

        public string vendor { get; set; } = default!;

        public string link { get; set; } = default!;

        /// <summary>
        /// With no type key the property keeps the enum's zero value.
        /// </summary>
        public PackageType type { get; set; } = default!;

        public bool installed { get; set; } = default!;

        public string? title { get; set; }

        public string? appType { get; set; }

        public bool required { get; set; } = default!;

        public bool enabled { get; set; } = default!;

        public Release? release { get; set; }

        public IList<Release>? releases { get; set; }

        /// <summary>
        /// Parse the json string and extract a package.
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>Package instance</returns>
        public static Package? Parse(string json, ILogging? logger)
        {
            Package? package = null;
            // Null or empty text skips the deserializer and returns null.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    package = JsonSerializer.Deserialize<Package?>(json, JSON_SERIALIZATER_OPTIONS);
                    if (null != package)
                    {
                        logger?.LogDebug("Package.Parse: {0} {1} {2} {3}", package.id, package.name, package.type, package.title);
                    }
                    else
                    {
                        logger?.LogDebug("Package.Parse null == package");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("Package.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("Package.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("Package.Parse InvalidOperationException");
                }
            }
            return package;
        }

        /// <summary>
        /// Parse the json string and extract a package list.
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>Package list</returns>
        public static IList<Package>? ParseList(string json, ILogging? logger)
        {
            IList<Package>? packages = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Uses the same options as Parse, so enum names in every array element are
                    // read the same way; an empty array gives an empty list and logs 0.
                    packages = JsonSerializer.Deserialize<IList<Package>?>(json, JSON_SERIALIZATER_OPTIONS);
                    if (null != packages)
                    {
                        logger?.LogDebug("Package.ParseList: {0} packages", packages.Count);
                    }
                    else
                    {
                        logger?.LogDebug("Package.ParseList null == packages");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("Package.ParseList JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("Package.ParseList ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("Package.ParseList InvalidOperationException");
                }
            }
            return packages;
        }
    }
}
