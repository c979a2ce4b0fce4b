/*
 * Holds a device name fixed at construction and a settable stopped flag; the constructor is
 * protected, so only derived types create instances, and a null name throws ArgumentNullException.
 */
using System;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public class S2SStopActionProperties
    {
        private bool m_bIsStopped;
        private string m_deviceName;
        public bool IsStopped { get { return m_bIsStopped; } set { m_bIsStopped = value; } }
        public string DeviceName { get { return m_deviceName; } }

        protected S2SStopActionProperties(string deviceName)
        {
            if (null == deviceName)
            {
                throw new ArgumentNullException("deviceName");
            }

            m_deviceName = deviceName;
        }
    }
}
