// Stand-in for the dependency lister depends.exe (a Windows program that can't be had here) that
// PelritorPM_Shell.CheckDlls writes out and runs as `depends /c /oc:"<out>" "<exe>"`. It writes
// to <out> (stdout without /oc:) the report CheckDlls reads: a header line, then one line per DLL
// that the PE file <exe> imports, the name between the first two quotes, the line starting with
// D for a delay-loaded DLL. Only the file's own import tables are read, not those of its DLLs.
// A file that is no PE file (an ELF binary, a script) needs no DLLs, and neither does a managed
// PE off Windows (Mono runs it itself, without mscoree.dll): for those only the header is written.
using System;
using System.IO;
using System.Text;

class Depends
{
    static int Main(string[] args)
    {
        string output = null;
        foreach (string arg in args)
            if (arg.StartsWith("/oc:"))
                output = arg.Substring(4);
        byte[] pe = File.ReadAllBytes(args[args.Length - 1]);
        TextWriter writer = output == null ? Console.Out : new StreamWriter(output);
        writer.WriteLine("Status,Module");
        if (pe.Length > 0x40 && pe[0] == 'M' && pe[1] == 'Z' && BitConverter.ToUInt32(pe, BitConverter.ToInt32(pe, 0x3C)) == 0x4550)
        {
            int nt = BitConverter.ToInt32(pe, 0x3C);
            int sections = BitConverter.ToUInt16(pe, nt + 6);
            int opt = nt + 24;
            int table = opt + BitConverter.ToUInt16(pe, nt + 20);
            bool pe64 = BitConverter.ToUInt16(pe, opt) == 0x20B;
            long image_base = pe64 ? BitConverter.ToInt64(pe, opt + 24) : BitConverter.ToUInt32(pe, opt + 28);
            int dirs = opt + (pe64 ? 112 : 96);
            int ndirs = BitConverter.ToInt32(pe, dirs - 4);
            bool managed = ndirs > 14 && BitConverter.ToUInt32(pe, dirs + 14 * 8) != 0;
            if (!managed || Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // data directory 1: import descriptors of 20 bytes, the name's RVA at 12
                uint rva = ndirs > 1 ? BitConverter.ToUInt32(pe, dirs + 8) : 0;
                for (int d = rva == 0 ? -1 : Offset(pe, table, sections, rva); d != -1 && BitConverter.ToUInt32(pe, d + 12) != 0; d += 20)
                    writer.WriteLine(",\"{0}\"", Name(pe, Offset(pe, table, sections, BitConverter.ToUInt32(pe, d + 12))));
                // data directory 13: delay-load descriptors of 32 bytes, attributes at 0 (bit 0 clear:
                // the old form holding addresses instead of RVAs), the name at 4
                rva = ndirs > 13 ? BitConverter.ToUInt32(pe, dirs + 13 * 8) : 0;
                for (int d = rva == 0 ? -1 : Offset(pe, table, sections, rva); d != -1 && BitConverter.ToUInt32(pe, d + 4) != 0; d += 32)
                {
                    long name = BitConverter.ToUInt32(pe, d + 4);
                    if ((BitConverter.ToUInt32(pe, d) & 1) == 0)
                        name -= image_base;
                    writer.WriteLine("D,\"{0}\"", Name(pe, Offset(pe, table, sections, name)));
                }
            }
        }
        writer.Close();
        return 0;
    }

    // The file offset of an RVA: in the section holding it, else (in the headers) the RVA itself.
    static int Offset(byte[] pe, int table, int sections, long rva)
    {
        for (int s = table; s < table + sections * 40; s += 40)
        {
            uint va = BitConverter.ToUInt32(pe, s + 12);
            if (rva >= va && rva < va + Math.Max(BitConverter.ToUInt32(pe, s + 8), BitConverter.ToUInt32(pe, s + 16)))
                return (int)(rva - va + BitConverter.ToUInt32(pe, s + 20));
        }
        return (int)rva;
    }

    static string Name(byte[] pe, int offset)
    {
        int end = Array.IndexOf(pe, (byte)0, offset);
        return Encoding.ASCII.GetString(pe, offset, end - offset);
    }
}
