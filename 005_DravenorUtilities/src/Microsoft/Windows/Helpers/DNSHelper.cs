/*
 * Resolves a host name through DNS and returns the addresses of one family, IPv4 or IPv6, as
 * strings. Each of the four methods runs the same steps: look up every address, keep those whose
 * AddressFamily matches, then copy their text forms into an array sized to the match count. The
 * parameterless forms resolve the local machine name and the others take a caller-supplied name.
 * The methods share no state.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Resources;
using System.Security.Principal;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Management;
using System.Management.Instrumentation;
using System.Security.Permissions;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    public static class DNSHelper
    {
        public static string[] GetHostIPv4Addresses()
        {
            try
            {
                string hn = Dns.GetHostName();

                // Resolves Environment.MachineName, and the order DNS returns is kept through the
                // filter and the copy below.
                IPAddress[] ipAddress = Dns.GetHostAddresses(Environment.MachineName);


                List<IPAddress> rip = new List<IPAddress>();


                for (var x = 0; x < ipAddress.Length; x++)
                {
                    // InterNetwork means IPv4; any other family is dropped, so a host with only
                    // IPv6 addresses yields an empty array rather than null.
                    if (ipAddress[x].AddressFamily == AddressFamily.InterNetwork)
                    {
                        rip.Add(ipAddress[x]);
                    }
                }

                // Sized from the filtered list. For example, three resolved addresses of which two
                // are IPv4 give a two-element array of dotted-quad strings.
                string[] stringArray = new String[rip.Count];

                for (var i = 0; i < rip.Count; i++)
                {
                    stringArray[i] = rip[i].ToString();

                }
                return stringArray;

            }
            catch (Exception)
            {
                // Any failure, such as a name that cannot be resolved, returns null, so callers
                // must tell null (lookup failed) apart from an empty array (no addresses of this
                // family).
                return null;
            }
        }
        public static string[] GetHostIPv4Addresses(string strHostName)
        {
            try
            {
                // A null name throws, which the catch turns into null. An IP literal comes back as
                // itself without a DNS query.
                IPAddress[] ipAddress = Dns.GetHostAddresses(strHostName);


                List<IPAddress> rip = new List<IPAddress>();

                for (var x = 0; x < ipAddress.Length; x++)
                {
                    if (ipAddress[x].AddressFamily == AddressFamily.InterNetwork)
                    {
                        rip.Add(ipAddress[x]);

                    }
                }

                string[] stringArray = new String[rip.Count];

                for (var i = 0; i < rip.Count; i++)
                {
                    stringArray[i] = rip[i].ToString();

                }
                return stringArray;

            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string[] GetHostIPv6Addresses()
        {
            try
            {
                string hn = Dns.GetHostName();

                IPAddress[] ipAddress = Dns.GetHostAddresses(Environment.MachineName);


                List<IPAddress> rip = new List<IPAddress>();
                for (var x = 0; x < ipAddress.Length; x++)
                {
                    // Keeps only IPv6 addresses, and link-local ones may print with a scope suffix
                    // such as %12.
                    if (ipAddress[x].AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        rip.Add(ipAddress[x]);

                    }
                }


                string[] stringArray = new String[rip.Count];

                for (var i = 0; i < rip.Count; i++)
                {
                    stringArray[i] = rip[i].ToString();

                }



                return stringArray;

            }

            catch (Exception)
            {
                // Same null-on-failure rule as the IPv4 methods.
                return null;
            }
        }

        public static string[] GetHostIPv6Addresses(string strHostName)
        {
            try
            {
                IPAddress[] ipAddress = Dns.GetHostAddresses(strHostName);


                List<IPAddress> rip = new List<IPAddress>();
                for (var x = 0; x < ipAddress.Length; x++)
                {
                    if (ipAddress[x].AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        rip.Add(ipAddress[x]);

                    }
                }


                string[] stringArray = new String[rip.Count];

                for (var i = 0; i < rip.Count; i++)
                {
                    stringArray[i] = rip[i].ToString();

                }



                return stringArray;

            }

            catch (Exception)
            {
                return null;
            }
        }
    }

}
