// Stand-in for System.EnterpriseServices.Internal.GenerateMetadata.SearchPath (Win32 SearchPath
// behind it; Mono's throws NotImplementedException), the only member PrilaBex uses. It looks for
// fileName (extension added when fileName has none) in path, or with no path in the program's
// directory, the current directory and each PATH directory, matching names without regard to
// case as Windows does. It returns the length of the full name found, 0 when not found; buffer
// and filePart are left as they are (a .NET string can't be written back to the caller).
using System;
using System.IO;

namespace System.EnterpriseServices.Internal
{
    public class GenerateMetadata
    {
        public static int SearchPath(string path, string fileName, string extension, int numBufferChars, string buffer, int[] filePart)
        {
            if (extension != null && !Path.HasExtension(fileName))
                fileName += extension;
            string[] dirs;
            if (path != null && path != "")
                dirs = new string[] { path };
            else
                dirs = (AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.CurrentDirectory + Path.PathSeparator
                    + Environment.GetEnvironmentVariable("PATH")).Split(Path.PathSeparator);
            foreach (string dir in dirs)
            {
                try
                {
                    foreach (string file in Directory.GetFiles(dir))
                        if (string.Compare(Path.GetFileName(file), fileName, true) == 0)
                            return Path.GetFullPath(file).Length;
                }
                catch { }
            }
            return 0;
        }
    }
}
