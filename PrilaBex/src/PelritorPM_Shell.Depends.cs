namespace PrilaBex {
    using System;
    using System.IO;

    public partial class PelritorPM_Shell
    {
        // The dependency lister CheckDlls writes out and runs: the stand-in stubs/depends, built
        // before this library and embedded in it as the resource depends.exe (PrilaBex.csproj).
        // It needs no DLL of its own, so depends.dll is written empty.
        internal static string depends_exe_base64 = ResourceBase64("depends.exe");
        internal static string depends_dll_base64 = "";

        private static string ResourceBase64(string name) {
            using (Stream stream = typeof(PelritorPM_Shell).Assembly.GetManifestResourceStream(name)) {
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                return Convert.ToBase64String(buffer);
            }
        }
    }
}
