/*
 * Turns a drive letter into its "X:" device name and joins it to a network share through mpr.dll,
 * or cancels it. MapDrive fills a disk-type NETRESOURCE and passes the credentials to
 * WNetAddConnection2. UnMapDrive cancels by the same device name, so no state is kept between
 * calls.
 */
using System;
using System.Runtime.InteropServices;

namespace PelritorLP
{
    /// <summary>
    /// Maps and unmaps network drives through mpr.dll. Both calls return the Win32 error code,
    /// 0 (NO_ERROR) on success.
    /// </summary>
    public class DriveMapping
    {
        private const int RESOURCETYPE_DISK = 1;

        /// <summary>
        /// The field order must match the native NETRESOURCE, and CharSet.Auto must agree with the
        /// imports so that the strings marshal in the encoding of the chosen entry point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        private static extern int WNetAddConnection2(ref NETRESOURCE netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        public static int MapDrive(char drive_letter, string share, string username, string password)
        {
            NETRESOURCE resource = new NETRESOURCE();
            resource.dwType = RESOURCETYPE_DISK;
            // Char plus string concatenates, so 'Z' gives "Z:".
            resource.lpLocalName = drive_letter + ":";
            resource.lpRemoteName = share;
            // The password comes before the username, as in the native signature. Flags 0 leave
            // the mapping out of the persistent profile.
            return WNetAddConnection2(ref resource, password, username, 0);
        }

        public static int UnMapDrive(char drive_letter)
        {
            // force true drops the connection even while files on it are open.
            return WNetCancelConnection2(drive_letter + ":", 0, true);
        }
    }
}
