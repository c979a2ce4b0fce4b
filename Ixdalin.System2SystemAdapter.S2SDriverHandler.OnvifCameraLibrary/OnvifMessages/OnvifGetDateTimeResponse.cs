using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Answer to GetSystemDateAndTime: the UTC clock of the device.
    /// </summary>
    public class OnvifGetDateTimeResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetSystemDateAndTimeResponse.
        /// </summary>
        [XmlRoot("GetSystemDateAndTimeResponse", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetDateTimeResponseBody", Namespace = DeviceServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the date and time settings.
            /// </summary>
            public SystemDateTime SystemDateAndTime { get; set; }
        }

        /// <summary>
        /// tt:SystemDateTime.
        /// </summary>
        [XmlType("SystemDateTime", Namespace = SchemaNamespace)]
        public class SystemDateTime
        {
            /// <summary>
            /// Gets or sets the UTC date and time.
            /// </summary>
            public DateTimeValue UTCDateTime { get; set; }
        }

        /// <summary>
        /// tt:DateTime.
        /// </summary>
        [XmlType("DateTime", Namespace = SchemaNamespace)]
        public class DateTimeValue
        {
            /// <summary>
            /// Gets or sets the time.
            /// </summary>
            public TimeValue Time { get; set; }

            /// <summary>
            /// Gets or sets the date.
            /// </summary>
            public DateValue Date { get; set; }
        }

        /// <summary>
        /// tt:Time.
        /// </summary>
        [XmlType("Time", Namespace = SchemaNamespace)]
        public class TimeValue
        {
            /// <summary>
            /// Hour, Minute and Second default to 0 when their elements are missing.
            /// </summary>
            public int Hour { get; set; }

            public int Minute { get; set; }

            public int Second { get; set; }
        }

        /// <summary>
        /// tt:Date.
        /// </summary>
        [XmlType("Date", Namespace = SchemaNamespace)]
        public class DateValue
        {
            /// <summary>
            /// Year, Month and Day default to 0 when their elements are missing. A missing Day or
            /// Month then gives 0, which the DateTime constructor in UtcTime rejects with
            /// ArgumentOutOfRangeException.
            /// </summary>
            public int Year { get; set; }

            public int Month { get; set; }

            public int Day { get; set; }
        }

        private OnvifGetDateTimeResponse(ResponseBody body)
            : base(OnvifMessageType.GetDateTimeResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor is private and CreateObject passes a
        /// ResponseBody.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the UTC time of the device (<see cref="DateTime.MinValue"/> when the device tells none).
        /// </summary>
        public DateTime UtcTime
        {
            get
            {
                // Null when either SystemDateAndTime or UTCDateTime is missing.
                DateTimeValue utc = Response.SystemDateAndTime?.UTCDateTime;
                // DateTime.MinValue stands for "no time given". Callers compare against it rather
                // than against null.
                DateTime ret = DateTime.MinValue;
                // Both Date and Time must be present. If either is missing, the value stays
                // MinValue.
                if (utc?.Date != null && utc.Time != null)
                {
                    // The fields are taken as UTC with no range check. Out-of-range values such as
                    // Hour 24 or Month 13 make the constructor throw ArgumentOutOfRangeException.
                    ret = new DateTime(utc.Date.Year, utc.Date.Month, utc.Date.Day, utc.Time.Hour, utc.Time.Minute, utc.Time.Second, DateTimeKind.Utc);
                }
                return ret;
            }
        }

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetDateTimeResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null when the answer does not parse.
            return body == null ? null : new OnvifGetDateTimeResponse(body);
        }
    }
}
