/*
 * Collects the machine facts attached to each sign-in request as PPMAttribute name/value pairs.
 * Whether the process runs in a remote session decides two things. It picks whether the IP comes
 * from the remote client's address via the WTS API or from the local host's DNS entry, and whether
 * the location value is "winRemote" or "winLocal". Host name, the base64-encoded OS caption and a
 * fixed install version follow. Each value is logged at debug level as it is read.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace ZaltaLia
{
    /// <summary>
    /// Gathers the device attributes added to every sign-in request. Every attribute name carries
    /// the norrator prefix.
    /// </summary>
    public static class PPMAttributesCollector
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PPMAttributesCollector));
        /// <summary>
        /// WTSQuerySessionInformation takes the info class as a raw int.
        /// </summary>
        private const int ClientAddress = (int)WTS_INFO_CLASS.WTSClientAddress;
        /// <summary>
        /// -1 together with the IntPtr.Zero server handle asks about the calling process's own
        /// session on the local machine.
        /// </summary>
        private const int CurrentSession = -1;
        private static readonly IntPtr CurrentServer = IntPtr.Zero;
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        /// <summary>
        /// The sequential layout with a 20-byte inline array lets Marshal.PtrToStructure copy the
        /// client-address buffer returned by WTSQuerySessionInformation in one step.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct WF_CLIENT_ADDRESS
        {
            public int AddressFamily;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] Address;
        }

        [DllImport("wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int iSessionId, int infotype, out IntPtr ppBuffer, out int pBytesReturned);

        /// <summary>
        /// Releases buffers that WTSQuerySessionInformation allocated; it is called only after
        /// their contents have been copied.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        public static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// Returns six attributes in a fixed order: IsRemote, Ip, HostName, OpSystem, InstallVer,
        /// SpAlias. Ip is null when the WTS query fails. A local session with no IPv4 address
        /// throws from GetLocalIPAddress instead of returning a list.
        /// </summary>
        public static List<PPMAttribute> GetPPMAttributes()
        {
            List<PPMAttribute> attributes = new List<PPMAttribute>();
            bool remoteSession = IsRemoteSession();
             
            attributes.Add(new PPMAttribute("norratorIsRemote", 
                remoteSession.ToString().ToLower()));

            string ipAttribute = string.Empty;
            string authenticationLocation = string.Empty;

            if (remoteSession)
            {
                ipAttribute = GetClientAddress();
                authenticationLocation = "winRemote";
            }
            else
            {
                ipAttribute = GetLocalIPAddress();
                authenticationLocation = "winLocal";
            }
            attributes.Add(new PPMAttribute("norratorIp", ipAttribute));

            var machineName = GetMachineName();
            attributes.Add(new PPMAttribute("norratorHostName", machineName));

            var operationSystemName = GetOperationSystemName();
            // For example, "Windows" is sent as "base64:V2luZG93cw==".
            attributes.Add(new PPMAttribute("norratorOpSystem", GetBase64Value(operationSystemName)));

            attributes.Add(new PPMAttribute("norratorInstallVer", "1.0.0"));

            attributes.Add(new PPMAttribute("norratorSpAlias", authenticationLocation));

            return attributes;
        }

        /// <summary>
        /// TerminalServerSession is true when the process runs inside a Remote Desktop session.
        /// </summary>
        private static bool IsRemoteSession()
        {
            var remoteSession = SystemInformation.TerminalServerSession;

            log.Debug(string.Format("Is remote session: {0}", remoteSession));

            return remoteSession;
        }
        
        private static string GetMachineName()
        {
            var machineName = Environment.MachineName;

            log.Debug(string.Format("The machine name is: {0}", machineName));
            
            return machineName;
        }
        
        /// <summary>
        /// returns the local IP
        /// </summary>
        private static string GetLocalIPAddress()
        {
            // Returns the first IPv4 address in the order DNS lists them and skips IPv6 entries;
            // it throws if the host has none.
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    var localIp = ip.ToString();

                    log.Debug(string.Format("the local ip is: {0}", localIp));
                    return localIp;
                }
            }
            throw new Exception("Local IP Address Not Found!");
        }

        /// <summary>
        /// Encodes the text as UTF-8, then base64, and adds the "base64:" prefix so the receiver
        /// can tell the value is encoded.
        /// </summary>
        private static string GetBase64Value(String value)
        {
            Byte[] bytes = Encoding.UTF8.GetBytes(value);
            var result = Convert.ToBase64String(bytes);

            var ret = "base64:" + result;

            log.Debug(string.Format("orginal value: {0}, base64:{1}",value, result));

            return ret;

        }

        /// <summary>
        /// Takes the Caption of the first Win32_OperatingSystem object from WMI and falls back to
        /// "Unknown" when there is no object or the caption is null. The using blocks dispose the
        /// searcher and the result collection.
        /// </summary>
        private static string GetOperationSystemName()
        {
            object name;
            using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
            using (var operatingSystems = searcher.Get())
            {
                name = operatingSystems.OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
            }
            var result = name != null ? name.ToString() : "Unknown";

            log.Debug(string.Format("Operation system is: {0}", result));

            return result;
        }

        public static string GetClientAddress()
        {
            IntPtr buffer;
            int strLen;
            bool success = WTSQuerySessionInformation(CurrentServer, CurrentSession, ClientAddress, out buffer, out strLen);

            if (!success)
            {
                return null;
            }

            var wfca = (WF_CLIENT_ADDRESS)Marshal.PtrToStructure(buffer, typeof(WF_CLIENT_ADDRESS));

            var ip = (wfca.Address[2] + "." + wfca.Address[3] + "." + wfca.Address[4] + "." + wfca.Address[5]);

            // The struct was already copied into managed memory, so the ip string built above
            // stays valid after the native buffer is freed.
            WTSFreeMemory(buffer);

            log.Debug(string.Format("The client address is: {0}", ip));

            return ip;
        }
    }
}
