namespace PrilaBex {
    // Temporary: the dependency lister's data is added by its own partial file (GAPS §6).
    public partial class PelritorPM_Shell
    {
        internal static string depends_exe_base64 = "", depends_dll_base64 = "";
    }
}
