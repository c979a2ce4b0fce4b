/*
 * Holds one outstanding TFTP read request: the client endpoint, file name, file bytes, block size,
 * timeout and options. A stopwatch started at construction measures the request's age. Equality
 * rests only on the endpoint and the file name, the latter ignoring case. A repeated request from
 * the same client for the same file therefore compares equal to the stored one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace Ixdalin.Omneo.Helpers.Tftp
{
    internal class ReadRequest
    {
        #region Variables
        private System.Net.IPEndPoint m_ipEndPoint;
        private String m_fileName;
        private byte[] m_data;
        private System.UInt16 m_blockSize;
        private System.UInt16 m_timeOut;
        private Dictionary<string, string> m_options = new Dictionary<string, string>();
        long m_requestTime = 0;
        Stopwatch m_timer;

        #endregion
        #region Public Properties
        public System.Net.IPEndPoint EndPoint { get { return m_ipEndPoint; } }
        public String FileName { get { return m_fileName; } }
        public byte[] Data { get { return m_data; } }
        public System.UInt16 BlockSize { get { return m_blockSize; } }
        public System.UInt16 TimeOut { get { return m_timeOut; } }
        public Dictionary<string, string> Options { get { return m_options; } }
        public long RequestTime { get { return m_requestTime; } }
        public long ElapsedTime { get { return m_timer.ElapsedMilliseconds; } }
        #endregion

        #region Constructors
        public ReadRequest(System.Net.IPEndPoint endpoint, String fileName, byte[] data,
            System.UInt16 blockSize, System.UInt16 timeOut, Dictionary<string, string> options)
        {
            this.m_timer = new Stopwatch();
            m_timer.Start();
            // Read right after Start, so RequestTime is the stopwatch reading at creation, near
            // zero; ElapsedTime then gives the milliseconds since construction.
            m_requestTime = m_timer.ElapsedMilliseconds;

            this.m_ipEndPoint = endpoint;
            this.m_fileName = fileName;
            this.m_data = data;
            this.m_blockSize = blockSize;
            this.m_timeOut = timeOut;
            // Replaces the dictionary created at the field declaration and keeps the caller's
            // reference.
            this.m_options = options;
        }
        #endregion

        #region BaseClassOverrides
        /// <summary>
        /// Compare outstanding read requests with a new read request. 
        /// </summary>
        public override bool Equals(object obj)
        {
            // Any object that is not a ReadRequest, including null, compares unequal.
            bool reqsEqual = false;

            ReadRequest request = obj as ReadRequest;
            if (null != request)
            {
                // Comparing IP EndPoint and filename is considered enough at this time
                reqsEqual = (request.EndPoint.Equals(m_ipEndPoint) &&
                    request.FileName.Equals(m_fileName, System.StringComparison.OrdinalIgnoreCase));
            }
            return reqsEqual;
        }

        public override int GetHashCode()
        {
            return m_ipEndPoint.GetHashCode() ^ m_fileName.GetHashCode();
        }
        #endregion
    }
}
