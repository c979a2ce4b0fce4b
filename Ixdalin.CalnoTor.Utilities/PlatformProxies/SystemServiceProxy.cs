/*
 * Reads system information, date and time, the type plate and sensor list from a system API over
 * HTTPS. Neither constructor supplies a token, so these requests carry no Authorization header.
 * Each method GETs one path under BASE_URL and parses the returned string, which is null when the
 * request fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    public class SystemServiceProxy : BaseServiceProxy
    {
        private const string BASE_URL = "/system/api/v1/";

        public SystemServiceProxy(ILogging logger)
            : base(logger)
        {
        }

        public SystemServiceProxy(ILogging logger, Uri remoteHost)
            : base(logger, remoteHost)
        {
        }

        public SystemInfo GetSystemInfo()
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "info");

            return SystemInfo.Parse(GetRemoteHost(url), Logger);
        }

        public DateAndTime GetDateAndTime()
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "time");

            return DateAndTime.Parse(GetRemoteHost(url), Logger);
        }

        public TypePlate GetTypePlate()
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "typeplate");

            return TypePlate.Parse(GetRemoteHost(url), Logger);
        }

        public IList<Sensor> GetSensors()
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "sensors");

            return Sensor.ParseList(GetRemoteHost(url), Logger);
        }
    }
}
