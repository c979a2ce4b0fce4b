/*
 * Reads process snapshots from JSON. ProcessInfo holds one process's name, ids, memory, CPU share
 * and snap name, and ProcessList wraps an array of them under a processList key. Each Parse
 * returns null on empty input or on the caught deserialization exceptions, and logs the outcome to
 * the optional logger.
 */
namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;

    public class ProcessInfo
    {
        public string? processname { get; set; }

        /// <summary>
        /// Signed 64-bit, so any whole JSON number in that range fits; a fractional value throws
        /// JsonException and Parse returns null.
        /// </summary>
        public long pid { get; set; }

        public long ppid { get; set; }

        /// <summary>
        /// Unsigned, so a negative JSON number cannot be stored and makes Deserialize throw
        /// JsonException, which Parse turns into null.
        /// </summary>
        public ulong memoryInBytes { get; set; }

        public float cpuInPercent { get; set; }

        public string? snapName { get; set; }

        public static ProcessInfo? Parse(string json, ILogging? logger)
        {
            ProcessInfo? processInfo = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    processInfo = JsonSerializer.Deserialize<ProcessInfo?>(json);
                    if (null != processInfo)
                    {
                        logger?.LogDebug("ProcessInfo.Parse: {0} {1}", processInfo.processname, processInfo.snapName);
                    }
                    else
                    {
                        logger?.LogDebug("ProcessInfo.Parse null == processInfo");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("ProcessInfo.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("ProcessInfo.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("ProcessInfo.Parse InvalidOperationException");
                }
            }
            return processInfo;
        }
    }

    public class ProcessList
    {
        public ProcessList()
        { }

        /// <summary>
        /// Stores the caller's list reference as given, so later changes the caller makes to that
        /// list show through.
        /// </summary>
        public ProcessList(IList<ProcessInfo>? processList)
        {
            this.processList = processList;
        }

        public IList<ProcessInfo>? processList { get; set; }

        public static ProcessList? Parse(string json, ILogging? logger)
        {
            ProcessList? processList = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Expects {"processList":[...]}; a bare array at the top level throws
                    // JsonException and returns null.
                    processList = JsonSerializer.Deserialize<ProcessList?>(json);
                    if (null != processList)
                    {
                        // When the key is missing or null, the count falls back to 0 instead of
                        // throwing.
                        logger?.LogDebug("ProcessList.Parse: {0} processes", processList.processList?.Count ?? 0);
                    }
                    else
                    {
                        logger?.LogDebug("ProcessList.Parse null == processList");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("ProcessList.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("ProcessList.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("ProcessList.Parse InvalidOperationException");
                }
            }
            return processList;
        }
    }
}
