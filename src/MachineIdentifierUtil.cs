/*
 * Reads identifiers of the local machine: its name, which is added to each uploaded form, and the
 * hardware addresses of its network adapters.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace DataManager
{
    internal class MachineIdentifierUtil
    {
        public static String getMachineName()
        {
            return System.Environment.MachineName;
        }

        public static List<string> getMAC()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            // Returns null rather than an empty list when no adapters are reported. Adapters whose
            // hardware address prints as empty are skipped.
            if (adapters == null || adapters.Length < 1)
            {
                return null;
            }

            var items = new List<string>();
            foreach (var adapter in adapters)
            {
                var mac = adapter.GetPhysicalAddress();
                if (mac.ToString() != "")
                {
                    items.Add(mac.ToString());
                }
            }

            return items;
        }
    }
}
