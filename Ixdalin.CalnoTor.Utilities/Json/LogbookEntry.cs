/*
 * Turns JSON text into logbook records: one record, a top-level array of records, or an object
 * that holds the array under an entries key. Each Parse method follows the same path. Empty input
 * returns null at once; otherwise System.Text.Json deserializes with default options, the outcome
 * goes to the optional logger, and three exception types are caught so the caller gets null
 * instead of an exception. Default options match property names case-sensitively, so JSON keys
 * must be spelled exactly like the lowercase property names.
 */
namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;

    /// <summary>
    /// Filled by the deserializer through the implicit parameterless constructor and public
    /// setters; keys absent from the JSON leave the strings null and timestamp at
    /// DateTime.MinValue.
    /// </summary>
    public class LogbookEntry
    {
        /// <summary>
        /// A timestamp string that System.Text.Json cannot read as a DateTime makes Deserialize
        /// throw JsonException, so Parse returns null for the whole entry rather than a partial
        /// one.
        /// </summary>
        public DateTime timestamp { get; set; }

        public string? mainTitle { get; set; }

        public string? moduleName { get; set; }

        public string? messageType { get; set; }

        public string? logLevel { get; set; }

        public static LogbookEntry? Parse(string json, ILogging? logger)
        {
            // Stays null on every failure path, because the assignment inside the try only
            // completes if Deserialize returns.
            LogbookEntry? entry = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // The JSON literal null deserializes to null without throwing and takes the
                    // else branch.
                    entry = JsonSerializer.Deserialize<LogbookEntry?>(json);
                    if (null != entry)
                    {
                        logger?.LogDebug("LogbookEntry.Parse: {0} {1} {2} {3}", entry.timestamp, entry.mainTitle, entry.moduleName, entry.messageType, entry.logLevel);
                    }
                    else
                    {
                        logger?.LogDebug("LogbookEntry.Parse null == entry");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("LogbookEntry.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("LogbookEntry.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("LogbookEntry.Parse InvalidOperationException");
                }
            }
            return entry;
        }

        /// <summary>
        /// Expects a top-level JSON array; for example [{"mainTitle":"a"},{"mainTitle":"b"}] gives
        /// a list of two. An object at the top level throws JsonException and yields null, while an
        /// empty array [] gives an empty list, not null.
        /// </summary>
        public static IList<LogbookEntry>? ParseList(string json, ILogging? logger)
        {
            IList<LogbookEntry>? entries = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    entries = JsonSerializer.Deserialize<IList<LogbookEntry>?>(json);
                    if (null != entries)
                    {
                        logger?.LogDebug("LogbookEntry.ParseList: {0} packages", entries.Count);
                    }
                    else
                    {
                        logger?.LogDebug("LogbookEntry.ParseList null == entries");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("LogbookEntry.ParseList JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("LogbookEntry.ParseList ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("LogbookEntry.ParseList InvalidOperationException");
                }
            }
            return entries;
        }
    }

    /// <summary>
    /// Wrapper for payloads shaped as {"entries":[...]}, unlike ParseList, which expects the bare
    /// array.
    /// </summary>
    public class LogbookEntryData
    {
        public IList<LogbookEntry>? entries { get; set; }

        public static LogbookEntryData? Parse(string json, ILogging? logger)
        {
            LogbookEntryData? data = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // An object without an entries key still yields a non-null data object whose
                    // entries is null, so callers must check both levels.
                    data = JsonSerializer.Deserialize<LogbookEntryData?>(json);
                    if (null != data)
                    {
                        logger?.LogDebug("LogbookEntry.Parse: {0} {1} {2} {3}", data.entries?.Count ?? 0);
                    }
                    else
                    {
                        logger?.LogDebug("LogbookEntry.Parse null == data");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("LogbookEntry.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("LogbookEntry.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("LogbookEntry.Parse InvalidOperationException");
                }
            }
            return data;
        }
    }
}
