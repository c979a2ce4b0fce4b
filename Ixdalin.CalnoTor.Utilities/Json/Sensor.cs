namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;

    /// <summary>
    /// Sensor class structure
    /// </summary>
    public class Sensor
    {
        /// <summary>
        /// Default constructor for automatic deserialization
        /// </summary>
        public Sensor() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The technical id of the sensor</param>
        /// <param name="title">The display name of the sensor</param>
        /// <param name="value">The sensor value</param>
        /// <param name="unit">The unit of the sensor value</param>
        public Sensor(string id, string title, string value, string unit)
        {
            this.id = id;
            this.title = title;
            this.value = value;
            this.unit = unit;
        }

        /// <summary>
        /// The technical id of the sensor.
        /// </summary>
        public string? id { get; set; }

        /// <summary>
        /// The display name of the sensor.
        /// </summary>
        public string? title { get; set; }

        /// <summary>
        /// The sensor value.
        /// </summary>
        public string? value { get; set; }

        /// <summary>
        /// The unit of the sensor value.
        /// </summary>
        public string? unit { get; set; }

        /// <summary>
        /// Parse the json string and extract the sensor
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>Sensor instance</returns>
        public static Sensor? Parse(string json, ILogging? logger)
        {
            // Extra keys in the JSON are ignored, and missing ones leave the field null.
            Sensor? sensor = null;
            // Null or empty input returns null without calling Deserialize, which throws
            // ArgumentNullException on null.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // All four fields are strings, so a numeric value like {"value": 21.5} throws
                    // JsonException and the method returns null. The sender must quote numbers.
                    sensor = JsonSerializer.Deserialize<Sensor?>(json);
                    if (null != sensor)
                    {
                        logger?.LogDebug("Sensor.Parse: {0} {1} {2} {3}", sensor.id, sensor.title, sensor.value, sensor.unit);
                    }
                    else
                    {
                        logger?.LogDebug("Sensor.Parse null == sensor");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("Sensor.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("Sensor.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("Sensor.Parse InvalidOperationException");
                }
            }
            // Null covers both a JSON null literal and every caught error; no partial sensor is
            // returned.
            return sensor;
        }

        /// <summary>
        /// Parse the json string and extract the sensor list.
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>Sensor list</returns>
        public static IList<Sensor>? ParseList(string json, ILogging? logger)
        {
            IList<Sensor>? sensors = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Needs a top-level JSON array. "[]" yields an empty list, while "null" yields
                    // null, the same result as a parse failure.
                    sensors = JsonSerializer.Deserialize<IList<Sensor>?>(json);
                    if (null != sensors)
                    {
                        logger?.LogDebug("Sensor.ParseList: {0} sensors", sensors.Count);
                    }
                    else
                    {
                        logger?.LogDebug("Sensor.ParseList null == sensors");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("Sensor.ParseList JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("Sensor.ParseList ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("Sensor.ParseList InvalidOperationException");
                }
            }
            return sensors;
        }
    }
}
