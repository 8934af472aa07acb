using System;
using System.IO;
using System.Text;
using Xunit;

namespace PrilaBex.Tests
{
    /// <summary>
    /// mpiexec -validate: each node's manager checks the program, its DLLs and the working
    /// directory (launch_info) without starting it.
    /// </summary>
    public class ValidateTests
    {
        static readonly string Mpiexec = Path.Combine(UserHome.Bin, "mpiexec.exe");

        static int Count(string text, string part)
        {
            return text.Split(new string[] { part }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void EachNodeShowsCommandLineAndWorkingDirectory()
        {
            using (UserHome home = UserHome.WithStore())
            {
                string output = home.Run("mpiexec.exe", "-validate -localonly 2 " + Mpiexec + " -version");
                Assert.Equal(0, home.ExitCode);
                Assert.Equal(2, Count(output, "Command line: " + Mpiexec + " -version\n"));
                Assert.Equal(2, Count(output, "Working directory: " + home.Dir + "\n"));
                Assert.DoesNotContain("ERROR", output);
            }
        }

        [Fact]
        public void MissingProgramIsAnErrorMissingDirectoryAWarning()
        {
            using (UserHome home = UserHome.WithStore())
            {
                Assert.Contains("ERROR: Path not found: nothere.exe", home.Run("mpiexec.exe", "-validate -localonly 1 nothere.exe"));
                Assert.Equal(255, home.ExitCode); // -1
                // a program named by its path is not looked for on PATH
                Assert.Contains("ERROR: Path not found: /no/such/dir/hostname", home.Run("mpiexec.exe", "-validate -localonly 1 /no/such/dir/hostname"));
                Assert.Equal(255, home.ExitCode);
                string missing_dir = Path.Combine(home.Dir, "nodir");
                Assert.Contains("WARNING: Working directory not found: " + missing_dir, home.Run("mpiexec.exe", "-validate -localonly 1 -wdir " + missing_dir + " " + Mpiexec));
                Assert.Equal(0, home.ExitCode);
            }
        }

        /// <summary>
        /// A 32-bit PE file with one section holding its import and delay-load descriptors and the
        /// DLL names, as a Windows linker would lay them out.
        /// </summary>
        static void WritePe(string file, string[] imports, string[] delayed)
        {
            byte[] pe = new byte[0x400];
            void Put(int offset, int value, int size = 4) { Array.Copy(BitConverter.GetBytes(value), 0, pe, offset, size); }
            pe[0] = (byte)'M'; pe[1] = (byte)'Z'; Put(0x3C, 0x40);
            Put(0x40, 0x4550); Put(0x44, 0x14C, 2); Put(0x46, 1, 2); Put(0x54, 0xE0, 2); Put(0x56, 0x102, 2);
            Put(0x58, 0x10B, 2); Put(0x58 + 28, 0x400000); Put(0x58 + 92, 16);
            // section .idata: file offset 0x200 at RVA 0x1000
            Encoding.ASCII.GetBytes(".idata").CopyTo(pe, 0x138);
            Put(0x138 + 8, 0x200); Put(0x138 + 12, 0x1000); Put(0x138 + 16, 0x200); Put(0x138 + 20, 0x200);
            int delay = 0x200 + 20 * (imports.Length + 1), name = delay + 32 * (delayed.Length + 1);
            Put(0x58 + 96 + 1 * 8, 0x1000);
            Put(0x58 + 96 + 13 * 8, delay - 0x200 + 0x1000);
            for (int i = 0; i < imports.Length + delayed.Length; i++)
            {
                string dll = i < imports.Length ? imports[i] : delayed[i - imports.Length];
                if (i < imports.Length)
                    Put(0x200 + 20 * i + 12, name - 0x200 + 0x1000);
                else
                {
                    Put(delay + 32 * (i - imports.Length), 1); // names given as RVAs
                    Put(delay + 32 * (i - imports.Length) + 4, name - 0x200 + 0x1000);
                }
                Encoding.ASCII.GetBytes(dll).CopyTo(pe, name);
                name += dll.Length + 1;
            }
            File.WriteAllBytes(file, pe);
        }

        [Fact]
        public void MissingDllsOfAPeProgram()
        {
            using (UserHome home = UserHome.WithStore())
            {
                // beside the program (not in the working directory), found without regard to case
                string app = Path.Combine(home.Dir, "app");
                Directory.CreateDirectory(app);
                File.WriteAllText(Path.Combine(app, "Present.DLL"), "");
                WritePe(Path.Combine(app, "app.exe"), new string[] { "present.dll", "prilabex_nowhere.dll" }, new string[] { "prilabex_later.dll" });
                // three managers at once, all writing out the dependency lister
                string output = home.Run("mpiexec.exe", "-validate -localonly 3 " + Path.Combine(app, "app.exe"));
                Assert.Equal(3, Count(output, "ERROR: Executable unable not start due to missing dlls: prilabex_nowhere.dll \n"));
                Assert.Equal(3, Count(output, "WARNING: Executable may not be able to run due to missing delay loaded dlls: prilabex_later.dll \n"));
                Assert.Equal(255, home.ExitCode);
            }
        }
    }
}
