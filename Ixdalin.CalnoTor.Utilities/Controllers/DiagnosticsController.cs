/*
 * Answers a GET by building a diagnostics zip in memory when the derived controller allows it, and
 * returns null otherwise. Entries come in a fixed order: system service JSON, installed packages,
 * task manager metrics and processes, one JSON file per logbook unit, fatal log files, then the
 * derived controller's own additions. Proxies and authorization tokens are created fresh for every
 * request. The CALNOTOR_CORE define keeps the four Conditional methods in the build; without it,
 * calls to them are dropped and only fatal logs and application entries remain.
 */
#define CALNOTOR_CORE

namespace Ixdalin.CalnoTor.Utilities.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text.Json;
    using System.IO.Compression;
    using Microsoft.Extensions.Logging;
    using Microsoft.AspNetCore.Mvc;
    using Ixdalin.CalnoTor.Utilities.Json;
    using Ixdalin.CalnoTor.Utilities.PlatformProxies;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Provides diagnostics information suitable to be downloaded via the diagnostics web API.
    /// </summary>
    public abstract class DiagnosticsController : SnapInformationController
    {
        /// <summary>
        /// Name of the authorization scope required to read the diagnostics logbook.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1310:Field names should not contain underscore", Justification = "Matches platform naming.")]
        private const string LOGBOOK_DIAGNOSTICS_AUTHORIZATION_SCOPE = "logbook.diag.r";

        /// <summary>
        /// Name of the authorization scope required to read the trace logbook.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1310:Field names should not contain underscore", Justification = "Matches platform naming.")]
        private const string LOGBOOK_TRACE_AUTHORIZATION_SCOPE = "logbook.trace.r";

        /// <summary>
        /// Name of the authorization scope required to read the system logbook.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1310:Field names should not contain underscore", Justification = "Matches platform naming.")]
        private const string LOGBOOK_SYSTEM_AUTHORIZATION_SCOPE = "logbook.system.r";

        /// <summary>
        /// Validity time for platform service authorization tokens.
        /// </summary>
        private const int LOGBOOK_TOKEN_VALIDITY = 1;

        /// <summary>
        /// Provides the <code>JsonSerializerOptions</code> to be used for all JSON serialization.
        /// </summary>
        public static readonly JsonSerializerOptions JSON_SERIALIZER_OPTIONS = new JsonSerializerOptions
        {
            WriteIndented = true,
        };

        /// <summary>
        /// Derived controllers indicate if they allow the download of the diagnostics information.
        /// </summary>
        protected abstract bool DiagnosticsAllowed { get; }

        /// <summary>
        /// Provides the names of the logbook units the diagnostics package should contain.
        /// </summary>
        protected abstract IEnumerable<string>? LogbookUnits { get; }

        /// <summary>
        /// Derived controller can enhance the diagnostics information package by providing additional
        /// files and/or snapshots of in-memory properties and values.
        /// </summary>
        /// <param name="archive">The <code>ZipArchive</code> to modify</param>
        protected abstract void AddApplicationDiagnosticsInfo(ZipArchive archive);

        /// <summary>
        /// Gets the diagnostics information zip package.
        /// </summary>
        /// <returns>The diagnostics information zip package (binary data) or <code>null</code>, if the download is not allowed</returns>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route(nameof(GetDiagnosticsInformation))]
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1121:Use built-in type alias", Justification = "The alias byte[] yields a too long line, leaving the type instead makes the line fit again.")]
        public Byte[]? GetDiagnosticsInformation()
        {
            Byte[]? result = null;
            if (DiagnosticsAllowed)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The archive must be disposed before ToArray, because ZipArchive writes the
                    // central directory only on disposal; reading the stream inside this block
                    // would give an incomplete zip.
                    using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create))
                    {
                        // An exception from any proxy call or file read escapes the request; the
                        // using blocks still dispose the archive and the memory stream.
                        AddSystemServiceInfo(archive);
                        AddPackageManagerServiceInfo(archive);
                        AddTaskManagerServiceInfo(archive);
                        AddDiagnosticsLogBook(archive);
                        AddFatalLogs(archive);
                        AddApplicationDiagnosticsInfo(archive);
                    }

                    result = memoryStream.ToArray();
                }
            }

            return result;
        }

        /// <summary>
        /// Kept in the build only because CALNOTOR_CORE is defined at the top of this file, since
        /// Conditional is resolved where the call is compiled.
        /// </summary>
        [Conditional("CALNOTOR_CORE")]
        private void AddSystemServiceInfo(ZipArchive archive)
        {
            // Each of the three system service results gets its own indented JSON entry under
            // system/.
            SystemServiceProxy systemServiceProxy = new SystemServiceProxy(Logger);

            using (Stream stream = archive.CreateEntry("system/systeminfo.json", CompressionLevel.SmallestSize).Open())
            {
                JsonSerializer.Serialize(stream, systemServiceProxy.GetSystemInfo(), JSON_SERIALIZER_OPTIONS);
            }

            using (Stream stream = archive.CreateEntry("system/typeplate.json", CompressionLevel.SmallestSize).Open())
            {
                JsonSerializer.Serialize(stream, systemServiceProxy.GetTypePlate(), JSON_SERIALIZER_OPTIONS);
            }

            using (Stream stream = archive.CreateEntry("system/sensors.json", CompressionLevel.SmallestSize).Open())
            {
                JsonSerializer.Serialize(stream, systemServiceProxy.GetSensors(), JSON_SERIALIZER_OPTIONS);
            }
        }

        [Conditional("CALNOTOR_CORE")]
        private void AddPackageManagerServiceInfo(ZipArchive archive)
        {
            AuthorizationServiceProxy authorizationServiceProxy = new AuthorizationServiceProxy(Logger, SnapSystemDataDirectory);
            AuthorizationToken? authorizationToken = authorizationServiceProxy.GetAuthorizationToken(ApplicationServiceName, LOGBOOK_TOKEN_VALIDITY, new string[] { PACKAGE_MANAGER_AUTHORIZATION_SCOPE });
            Uri diagnosticsWebUri = new Uri("https://localhost/");
            PackageManagerServiceProxy packageManagerServiceProxy = new PackageManagerServiceProxy(Logger, diagnosticsWebUri, authorizationToken);

            using (Stream stream = archive.CreateEntry("packagemanager/packages.json", CompressionLevel.SmallestSize).Open())
            {
                JsonSerializer.Serialize(stream, packageManagerServiceProxy.GetPackages(), JSON_SERIALIZER_OPTIONS);
            }
        }

        [Conditional("CALNOTOR_CORE")]
        private void AddTaskManagerServiceInfo(ZipArchive archive)
        {
            TaskManagerServiceProxy taskManagerServiceProxy = new TaskManagerServiceProxy(Logger);

            using (Stream stream = archive.CreateEntry("task-manager/systemmetrics.json", CompressionLevel.SmallestSize).Open())
            {
                JsonSerializer.Serialize(stream, taskManagerServiceProxy.GetMetrics(), JSON_SERIALIZER_OPTIONS);
            }

            using (Stream stream = archive.CreateEntry("task-manager/processes.json", CompressionLevel.SmallestSize).Open())
            {
                JsonSerializer.Serialize(stream, taskManagerServiceProxy.GetProcesses(), JSON_SERIALIZER_OPTIONS);
            }
        }

        [Conditional("CALNOTOR_CORE")]
        private void AddDiagnosticsLogBook(ZipArchive archive)
        {
            AuthorizationServiceProxy authorizationServiceProxy = new AuthorizationServiceProxy(Logger, SnapSystemDataDirectory);
            // One token carries all three logbook read scopes, so one token and one proxy serve
            // every unit in the loop below.
            AuthorizationToken? authorizationToken = authorizationServiceProxy.GetAuthorizationToken(ApplicationServiceName, LOGBOOK_TOKEN_VALIDITY, new string[] { LOGBOOK_DIAGNOSTICS_AUTHORIZATION_SCOPE, LOGBOOK_SYSTEM_AUTHORIZATION_SCOPE, LOGBOOK_TRACE_AUTHORIZATION_SCOPE });
            Uri diagnosticsWebUri = new Uri("https://localhost/");
            LogbookProxy logBookAccess = new LogbookProxy(Logger, diagnosticsWebUri, authorizationToken);

            // A null LogbookUnits adds no logbook entries, although the token has already been
            // requested.
            if (LogbookUnits != null)
            {
                foreach (string logbookName in LogbookUnits)
                {
                    // For example, unit "system" becomes the entry "logbook/system.json".
                    string entryKey = string.Format(CultureInfo.InvariantCulture, "logbook/{0}.json", logbookName);
                    using (Stream stream = archive.CreateEntry(entryKey, CompressionLevel.SmallestSize).Open())
                    {
                        JsonSerializer.Serialize(stream, logBookAccess.GetEntries(logbookName), JSON_SERIALIZER_OPTIONS);
                    }
                }
            }
        }

        /// <summary>
        /// Not Conditional, so it runs whatever is defined; without a logger nothing is added. Each
        /// file in FatalLogDirectory that matches FatalLogSearchPattern is copied in under its own
        /// name, so "fatal1.log" becomes "application/fatallogs/fatal1.log". A missing directory
        /// makes GetFiles throw.
        /// </summary>
        private void AddFatalLogs(ZipArchive archive)
        {
            if (Logger != null)
            {
                DirectoryInfo directory = new DirectoryInfo(Logger.FatalLogDirectory);
                foreach (FileInfo fileInfo in directory.GetFiles(Logger.FatalLogSearchPattern))
                {
                    string entryKey = string.Format(CultureInfo.InvariantCulture, "application/fatallogs/{0}", fileInfo.Name);
                    archive.CreateEntryFromFile(fileInfo.FullName, entryKey, CompressionLevel.SmallestSize);
                }
            }
        }
    }
}
