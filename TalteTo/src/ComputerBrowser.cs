/*
 * Asks the network browser, through netapi32, for computer or domain names and keeps them in a
 * list read through Length, the indexer and enumeration. All the work happens in the private
 * constructor. One NetServerEnum call fills a buffer of SERVER_INFO_101 records, each record's
 * name is copied into a Computer, and the buffer is freed in finally. A nonzero return leaves the
 * list empty, and an exception keeps whatever was added before it; in both cases the message goes
 * into LastError, so callers check it after construction.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace TalteTo
{
    /// <summary>
    /// The computers (or, with SV_TYPE_DOMAIN_ENUM, the domains) the network browser knows, read
    /// with netapi32's NetServerEnum at level 101. LastError is "" when the browse worked.
    /// </summary>
    public class ComputerBrowser : IEnumerable
    {
        public enum ServerType : uint
        {
            SV_TYPE_ALL = 0xFFFFFFFF,
            SV_TYPE_DOMAIN_ENUM = 0x80000000,
        }

        public class Computer
        {
            public string Name;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SERVER_INFO_101
        {
            public int platform_id;
            public string name;
            public int version_major;
            public int version_minor;
            public uint type;
            public string comment;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        static extern int NetServerEnum(string servername, int level, out IntPtr bufptr, int prefmaxlen,
            out int entriesread, out int totalentries, uint servertype, string domain, IntPtr resume_handle);

        [DllImport("netapi32.dll")]
        static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Lets the API allocate a buffer large enough for every entry in one call, which is why no
        /// resume handle is passed.
        /// </summary>
        const int MAX_PREFERRED_LENGTH = -1;
        ArrayList computers = new ArrayList();
        public string LastError = "";

        public ComputerBrowser(ServerType type) : this(type, null) { }

        public ComputerBrowser(string domain) : this(ServerType.SV_TYPE_ALL, domain) { }

        ComputerBrowser(ServerType type, string domain)
        {
            // Starts at zero so finally frees only a buffer the call actually allocated.
            IntPtr buffer = IntPtr.Zero;
            int read, total;
            try
            {
                // A null server name runs the query on the local computer.
                int ret = NetServerEnum(null, 101, out buffer, MAX_PREFERRED_LENGTH, out read, out total, (uint)type, domain, IntPtr.Zero);
                if (ret != 0)
                {
                    LastError = new Win32Exception(ret).Message;
                    return;
                }
                int size = Marshal.SizeOf(typeof(SERVER_INFO_101));
                // Uses read, not total, so only entries present in the buffer are walked.
                for (int i = 0; i < read; i++)
                {
                    // Records lie back to back. On 64-bit, size is 40 with padding, so record 2
                    // starts at buffer + 80. PtrToStructure copies name into a managed string, so
                    // it stays valid after NetApiBufferFree.
                    SERVER_INFO_101 info = (SERVER_INFO_101)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(SERVER_INFO_101));
                    Computer c = new Computer();
                    c.Name = info.name;
                    computers.Add(c);
                }
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    NetApiBufferFree(buffer);
            }
        }

        public int Length
        {
            get { return computers.Count; }
        }

        public Computer this[int index]
        {
            get { return (Computer)computers[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return computers.GetEnumerator();
        }
    }
}
