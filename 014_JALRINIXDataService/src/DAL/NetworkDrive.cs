using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace JALRINIX.DataService.DAL
{
    /// <summary>
    /// Connects a UNC share (the backup mirror) with the given credentials through the Windows
    /// networking API (mpr.dll), without a drive letter.
    /// </summary>
    public class NetworkDrive
    {
        private const int RESOURCETYPE_DISK = 1;
        private const int CONNECT_INTERACTIVE = 0x08;
        private const int CONNECT_PROMPT = 0x10;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType = RESOURCETYPE_DISK;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        public string ShareName { get; set; }

        public bool PromptForCredentials { get; set; }

        /// <summary>
        /// Drops the connection even when files on the share are still open.
        /// </summary>
        public bool Force { get; set; }

        public void MapDrive(string username, string password)
        {
            var netResource = new NETRESOURCE { lpRemoteName = ShareName };
            var flags = PromptForCredentials ? CONNECT_INTERACTIVE | CONNECT_PROMPT : 0;
            var result = WNetAddConnection2(netResource, password, string.IsNullOrEmpty(username) ? null : username, flags);
            if (result != 0)
            {
                throw new Win32Exception(result);
            }
        }

        public void UnMapDrive()
        {
            var result = WNetCancelConnection2(ShareName, 0, Force);
            if (result != 0)
            {
                throw new Win32Exception(result);
            }
        }
    }
}
