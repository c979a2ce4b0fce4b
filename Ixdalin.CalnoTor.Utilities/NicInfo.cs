/*
 * Picks one active IPv4 network interface and its address. FindNetworkInterface keeps only
 * interfaces that are up, not loopback and IPv4-capable, and collects at most one IPv4 unicast
 * address per IPv4 interface index. It returns null when none is found and the only candidate when
 * there is one. With several, it returns either the first entry or the one the user selects by
 * index at the console.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace Ixdalin.CalnoTor.Utilities
{
    /// <summary>
    /// Simple ip info
    /// </summary>
    public class NicInfo
    {
        private int m_nicIndex;
        private string m_name;
        private IPAddress m_ipAddress;
        /// <summary>
        /// Instances are created only by FindNetworkInterface.
        /// </summary>
        private NicInfo(int nicIndex, string name, IPAddress ipAddress)
        {
            m_nicIndex = nicIndex;
            m_name = name;
            m_ipAddress = ipAddress;
        }

        /// <summary>
        /// The nic index
        /// </summary>
        public int NicIndex
        {
            get
            {
                return m_nicIndex;
            }
        }

        /// <summary>
        /// the nic name as in connection settings
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// The bound IP address
        /// </summary>
        public IPAddress IpAddress
        {
            get
            {
                return m_ipAddress;
            }
        }

        /// <summary>
        /// Finds an IP4-capable and "active" network interface suitable to start the web EP on direct command channel
        /// </summary>
        /// <param name="chooseFirst">Whether to automatically choose if there are multiple</param>
        /// <returns>The NIC info | NULL if no valid found</returns>
        public static NicInfo FindNetworkInterface(bool chooseFirst)
        {
            Dictionary<int, NicInfo> foundOnes = new Dictionary<int, NicInfo>();
            NicInfo result = null;
            // search all candidates
            NetworkInterface[] allInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in allInterfaces)
            {
                if ((ni.OperationalStatus == OperationalStatus.Up) &&
                    ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    ni.Supports(NetworkInterfaceComponent.IPv4))
                {
                    IPInterfaceProperties ip = ni.GetIPProperties();
                    if (ip != null)
                    {
                        IPv4InterfaceProperties ipv4 = ip.GetIPv4Properties();
                        foreach (UnicastIPAddressInformation ipAddress in ip.UnicastAddresses)
                        {
                            if (ipAddress.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                if (!foundOnes.ContainsKey(ipv4.Index))
                                {
                                    // The description is stored as the name, and the key is the
                                    // IPv4 index, not the interface's position in the array.
                                    foundOnes.Add(ipv4.Index, new NicInfo(ipv4.Index, ni.Description, ipAddress.Address));
                                }
                                else
                                {
                                    // just replace in case 169.254. and x.x.1.1
                                    if (foundOnes[ipv4.Index].IpAddress.ToString().EndsWith(".1.1", StringComparison.Ordinal))
                                    {
                                        foundOnes[ipv4.Index] = new NicInfo(ipv4.Index, ni.Description, ipAddress.Address);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (foundOnes.Count > 1)
            {
                if (chooseFirst)
                {
                    // Takes the first entry the dictionary enumerates; no console input is read in
                    // this case.
                    result = System.Linq.Enumerable.First(foundOnes).Value;
                }
                else
                {
                    bool bSelected = false;
                    // Repeats until the input parses as an integer that is one of the listed
                    // indexes; bad input prints a message and shows the list again.
                    while (bSelected == false)
                    {
                        Console.WriteLine("Please select the network interface to use by entering the number:");
                        foreach (NicInfo ni in foundOnes.Values)
                        {
                            // Right-aligns the index in four characters (7 prints as "   7"),
                            // followed by the description.
                            Console.WriteLine("{0,4:###0} {1}", ni.NicIndex, ni.Name);
                        }
                        int iSelected;
                        if (Int32.TryParse(Console.ReadLine(), out iSelected))
                        {
                            if (foundOnes.ContainsKey(iSelected))
                            {
                                bSelected = true;
                                result = foundOnes[iSelected];
                            }
                            else
                            {
                                Console.WriteLine("Entered number is not in the list\n");
                            }
                        }
                        else
                        {
                            Console.WriteLine("Entered value is not a valid number\n");
                        }
                    }
                }
            }
            else if (foundOnes.Count == 1)
            {
                // A single candidate is returned without prompting, even when chooseFirst is
                // false.
                result = System.Linq.Enumerable.First(foundOnes).Value;
            }
            return result;
        }
    }
}
