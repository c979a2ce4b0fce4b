/*
 * Reads a JSON object that maps each application name to an array of theme names into a dictionary
 * subclass, so callers index it by application name directly.
 */
namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;

    /// <summary>
    /// ThemeList class structure
    /// </summary>
    public class ThemeList : Dictionary<string, IList<string>>
    {
        public static ThemeList? Parse(string json, ILogging? logger)
        {
            ThemeList? themeList = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // A top-level array, or a value that is not an array of strings, makes
                    // Deserialize throw JsonException, which is caught below and leaves null.
                    themeList = JsonSerializer.Deserialize<ThemeList?>(json);
                    if (null != themeList)
                    {
                        // Logs two counts, keys and total themes across all lists; for example
                        // {"a":["x","y"],"b":["z"]} gives 2 apps and 3 themes.
                        logger?.LogDebug("ThemeList.Parse: nr of theme apps = {0}, nr of available themes = {1}", themeList.Count, themeList.Select(t => t.Value.Count).Sum());
                    }
                    else
                    {
                        logger?.LogDebug("ThemeList.Parse null == themeList");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("ThemeList.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("ThemeList.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("ThemeList.Parse InvalidOperationException");
                }
            }
            return themeList;
        }
    }
}
