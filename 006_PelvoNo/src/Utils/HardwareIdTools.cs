/*
 * Builds hardware identifiers from the machine's network adapters, processor and motherboard.
 * InitPhysicalAddrs fills the shared MacAddrs dictionary, trying the WMI query in GetSafeMacs
 * first and falling back to GetUnsafeMacs from System.Net when that yields nothing. It records
 * that fallback in VirtualAdaptersMayBePresent. GetMacAddr reads that state and falls back to
 * GetGatewayMac, while GetCPUId and GetMoboSerial separately return WMI serial strings as ASCII
 * bytes. Almost every query swallows failures and returns null, an empty collection or a four-byte
 * fallback array.
 */
using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Linq;
using org.pdfclown.util.collections.generic;
using Support;

namespace PelvoNo.Utils
{
    public static class HardwareIdTools
    {
        /// <summary>
        /// Set only after a non-empty candidate set has been stored, so a failed initialization is
        /// retried by the next GetMacAddr call.
        /// </summary>
        private static bool _addrsInitialized = false;
        /// <summary>
        /// True when the WMI path returned null or nothing; GetMacAddr then ignores MacAddrs and
        /// uses the gateway adapter instead.
        /// </summary>
        public static bool VirtualAdaptersMayBePresent = false;

        /// <summary>
        /// Nothing in this class reads the bool values; they only carry the flag each scanner
        /// computes per address.
        /// </summary>
        public static readonly Dictionary<PhysicalAddress, bool> MacAddrs = new Dictionary<PhysicalAddress, bool>();        // <addr, refrain> 

        /// <summary>
        /// Initializes the "known" MAC Addrs: call this to refresh or to initialize updated data
        /// </summary>
        public static void InitPhysicalAddrs(bool forceInit = false)
        {
            // Without forceInit, a second call leaves the cached dictionary untouched.
            if (_addrsInitialized && !forceInit) return;

            var candidates = GetSafeMacs();
            VirtualAdaptersMayBePresent = candidates == null || candidates.Any() == false;
            if (VirtualAdaptersMayBePresent) candidates = GetUnsafeMacs();
            // When both scans come back empty, the previous MacAddrs contents and the initialized
            // flag are kept as they were.
            if (candidates == null || candidates.Any() == false) return;

            MacAddrs.Clear();
            MacAddrs.AddAll(candidates);
            _addrsInitialized = true;
        }


        // Return one of the MAC addresses 
        public static PhysicalAddress GetMacAddr(bool getGatewayAdapter = false)
        {
            // Initialization is skipped when the caller asks for the gateway adapter, since that
            // path never reads MacAddrs.
            if (!_addrsInitialized && !getGatewayAdapter) InitPhysicalAddrs(true);

            try
            {
                // The cached addresses are used only when the WMI scan succeeded; otherwise
                // control falls through to the gateway lookup.
                if (!getGatewayAdapter && MacAddrs.Any() && !VirtualAdaptersMayBePresent)
                {
                    foreach (var addr in MacAddrs)
                        if (addr.Key != null)
                            return addr.Key;
                }
                // Also reached when the dictionary holds only null keys.
                return GetGatewayMac();
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Converts the Pyysical addr to uint
        /// </summary>
        public static ulong MacAddrStrToUint(string macAddrStr)
        {
            string val;
            // Strips the label prefix of a Windows ipconfig line in either spacing variant,
            // leaving just the address text.
            if (macAddrStr.Contains("Physical Address. . . . . . . . . .")) val = macAddrStr.ReplaceString("Physical Address. . . . . . . . . .", String.Empty);
            else if (macAddrStr.Contains("Physical Address . . . . . . . . . . ")) val = macAddrStr.ReplaceString("Physical Address . . . . . . . . . . ", String.Empty);
            else val = macAddrStr;
            // The remainder must be plain hex digits: "001A2B3C4D5E" gives 0x001A2B3C4D5E, while
            // dashed text such as "00-1A-2B-3C-4D-5E" throws FormatException.
            return Convert.ToUInt64(val, 16);
        }

        /// <summary>
        /// Gets the MAC physical addrs of the main interfaces
        /// </summary>
        public static Dictionary<PhysicalAddress, bool> GetSafeMacs()
        {
            // Returns null below Windows version 6.1: 6.0 stops here, while 6.1 and 10.0 continue
            // to the query.
            if (Environment.OSVersion.Version.Major < 6 ||
                (Environment.OSVersion.Version.Major == 6 &&
                 Environment.OSVersion.Version.Minor < 1)) return null;

            var addrs = new Dictionary<PhysicalAddress, bool>();
            try
            {
                using (ManagementObjectCollection.ManagementObjectEnumerator networkAdapters =
                    new ManagementObjectSearcher(StringResources.ReadString(65708), StringResources.ReadString(65745)).Get().GetEnumerator())
                {
                    while (networkAdapters.MoveNext())
                    {
                        var networkAdapter = networkAdapters.Current;
                        string serialnum = networkAdapter["SerialNumber"] != null ? networkAdapter["SerialNumber"].ToString() : String.Empty;
                        string pnpDeviceId = networkAdapter["PNPDeviceID"] != null ? networkAdapter["PNPDeviceID"].ToString() : String.Empty;
                        var devType = Convert.ToUInt32(networkAdapter[StringResources.ReadString(66109)]);
                        var conStatus = Convert.ToUInt32(networkAdapter[StringResources.ReadString(66136)]);
                        // An adapter qualifies if its type value is 6, 9, 15 or 2, and its status
                        // value is 0, 2, 3 or 8.
                        bool notCheat = devType == 6 || devType == 9 || devType == 15;
                        bool isLinked = conStatus == 0 || conStatus == 2;
                        bool isActive = devType == 2;
                        bool isVirtual = conStatus == 3 || conStatus == 8;
                        // Adapters without both a serial number and a PNP device id are skipped
                        // whatever their type or status.
                        if (!serialnum.IsEmptyOrBlank() && !pnpDeviceId.IsEmptyOrBlank() && (notCheat || isActive) && (isLinked || isVirtual))
                        {
                            string macAddrStr = networkAdapter["MacAddress"] != null ? networkAdapter["MacAddress"].ToString() : String.Empty;
                            if (!macAddrStr.IsEmptyOrBlank())
                            {
                                PhysicalAddress addr = macAddrStr != null ? PhysicalAddress.Parse(macAddrStr) : null;
                                // Stores true when the type value is 2 or the status value is 3 or
                                // 8, and false otherwise.
                                addrs.Add(addr, isActive || isVirtual);
                            }
                        }
                    }
                }
            }
            catch (ManagementException)
            {
                // Only ManagementException becomes null here; InitPhysicalAddrs treats null like
                // an empty result.
                addrs = null;
            }
            return addrs;
        }

        // Returns true when the adapter has at least one gateway address
        public static bool IsGatewayAdapter(NetworkInterface adap)
        {
            IPInterfaceProperties adapProps = adap.GetIPProperties();
            if (adapProps == null) return false;

            ICollection<GatewayIPAddressInformation> gateways = adapProps.GatewayAddresses;
            // An adapter counts as a gateway adapter as soon as it reports one gateway address of
            // any family.
            if (gateways.Any() == false) return false;

            return true;
        }
        // Returns the MAC of the first adapter that has a gateway
        public static PhysicalAddress GetGatewayMac()
        {
            try
            {
                // Adapters are checked in the order the platform enumerates them, and the first
                // one with a gateway wins.
                List<NetworkInterface> nics = NetworkInterface.GetAllNetworkInterfaces()?.ToList();
                if (nics != null)
                {
                    foreach (var adap in nics)
                    {
                        if (HardwareIdTools.IsGatewayAdapter(adap))
                        {       // We found the gateway - return its hardware
                            return adap.GetPhysicalAddress();
                        }
                    }
                }
            }
            catch { }

            // Reached when no adapter has a gateway or when enumeration throws.
            return null;
        }

        /// <summary>
        /// Gets the MAC physical addrs of the main interfaces and returns features of if (status and type)
        /// </summary>
        public static Dictionary<PhysicalAddress, bool> GetUnsafeMacs()
        {
            var addrs = new Dictionary<PhysicalAddress, bool>();
            try
            {
                List<NetworkInterface> nics = NetworkInterface.GetAllNetworkInterfaces()?.ToList();
                if (nics != null && nics.Any())
                {
                    foreach (var adap in nics)
                    {
                        // Admits adapters that are Up, Unknown or Dormant; isBoth is true only for
                        // Up, and that value is stored with the address.
                        var op = adap.OperationalStatus == OperationalStatus.Up || adap.OperationalStatus == OperationalStatus.Unknown || adap.OperationalStatus == OperationalStatus.Dormant;
                        bool isBoth = adap.OperationalStatus == OperationalStatus.Up;
                        if (op | isBoth)
                        {
                            var addr = adap.GetPhysicalAddress();
                            addrs.Add(addr, isBoth);
                        }
                    }
                }
            }
            catch { }

            // Any exception ends the scan and returns whatever was collected before it.
            return addrs;
        }
        // Looking for a CPU SerialNum to use it as a MAXID
        public static byte[] GetCPUId()
        {
            try           // http://wutils.com/wmi/root/cimv2/win32_processor/properties.html#ProcessorId         
            {
                using (ManagementObjectCollection.ManagementObjectEnumerator processorCollection =
                    new ManagementObjectSearcher(StringResources.ReadString(66206)).Get().GetEnumerator())
                {
                    while (processorCollection.MoveNext())
                    {
                        // A missing property throws on ToString, which the catch turns into the
                        // fallback result.
                        string serialnum = processorCollection.Current[StringResources.ReadString(66237)].ToString();
                        if (!serialnum.IsEmptyOrBlank())
                            return Encoding.ASCII.GetBytes(serialnum);
                    }
                }
            }
            catch { }

            // Fallback when the query fails or every processor reports a blank value.
            return new byte[4];
        }
        // Looking for aMotherboard SerialNum 
        public static byte[] GetMoboSerial()
        {
            try
            {
                using (ManagementObjectCollection.ManagementObjectEnumerator moboItems = new ManagementObjectSearcher(StringResources.ReadString(66260)).Get().GetEnumerator())
                {
                    while (moboItems.MoveNext())
                    {
                        string serialnum = moboItems.Current[StringResources.ReadString(66291)].ToString();
                        if (!serialnum.IsEmptyOrBlank())
                            return Encoding.ASCII.GetBytes(serialnum); 
                    }
                }
            }
            catch { }

            // Same fallback as GetCPUId, returned when no motherboard entry yields a non-blank
            // serial.
            return new byte[4];
        }
    }
}
