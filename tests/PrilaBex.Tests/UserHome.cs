using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace PrilaBex.Tests
{
    /// <summary>
    /// A private HOME and Mono registry for one test, and the programs of the output folder run
    /// in it the way a user runs them (mono bin/X.exe ...).
    /// </summary>
    public class UserHome : IDisposable
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "prilabex-test-" + Guid.NewGuid().ToString("N"));

        public UserHome()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "machine"));
        }

        /// <summary>
        /// A home with the store that create_credential_store.exe -default makes and, with a
        /// script, that script as the executable prog.sh.
        /// </summary>
        public static UserHome WithStore(string script = null)
        {
            UserHome home = new UserHome();
            home.Run("create_credential_store.exe", "-default");
            if (script != null)
            {
                File.WriteAllText(Path.Combine(home.Dir, "prog.sh"), script);
                home.Run("/bin/chmod", "+x prog.sh", exe_path: true);
            }
            return home;
        }

        /// <summary>
        /// Adds the account acct (password pw) to the store, through CredentialStore.AddCredential
        /// in a process of this home (in the test runner the store would record its location in
        /// the runner's own registry).
        /// </summary>
        public void AddAccount()
        {
            Run("/usr/bin/csharp", "-r:" + Path.Combine(UserHome.Bin, "PrilaBex.dll") + " -e \"var s = new PrilaBex.CredentialStore(\\\"\\\"); var c = new PrilaBex.SecureCredential(s.Keys); c.Account = \\\"acct\\\"; c.Password = \\\"pw\\\"; s.AddCredential(c);\"", exe_path: true);
        }

        public string Output;
        public int ExitCode;

        /// <summary>
        /// Starts exe of the output folder with mono, or with exe: true any other program.
        /// </summary>
        public Process Start(string exe, string args, bool exe_path = false)
        {
            ProcessStartInfo si = exe_path ? new ProcessStartInfo(exe, args) : new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + args);
            si.UseShellExecute = false;
            si.RedirectStandardInput = true;
            si.RedirectStandardOutput = true;
            si.RedirectStandardError = true;
            si.WorkingDirectory = Dir;
            si.EnvironmentVariables["HOME"] = Dir;
            si.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "machine");
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            si.EnvironmentVariables["PRILABEX_DIR"] = Bin;
            // as the README's start commands: Jumpshot's javaw.exe is found in bin/
            si.EnvironmentVariables["PATH"] = Bin + ":" + si.EnvironmentVariables["PATH"];
            return Process.Start(si);
        }

        /// <summary>
        /// Runs exe to its end with input on stdin; Output holds stdout and stderr.
        /// </summary>
        public string Run(string exe, string args, string input = "", int seconds = 60, bool exe_path = false)
        {
            Process p = Start(exe, args, exe_path);
            StringBuilder output = new StringBuilder();
            p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            p.StandardInput.Write(input);
            p.StandardInput.Close();
            if (!p.WaitForExit(seconds * 1000))
            {
                p.Kill();
                throw new TimeoutException(exe + " " + args + " did not end: " + output);
            }
            p.WaitForExit();
            ExitCode = p.ExitCode;
            lock (output) Output = output.ToString();
            return Output;
        }

        /// <summary>
        /// Runs exe of the output folder in a terminal (script gives it one), for the masked prompts.
        /// </summary>
        public string RunInTerminal(string exe, string args, string input, int seconds = 60)
        {
            return Run("/usr/bin/script", "-qec \"mono " + Path.Combine(Bin, exe) + " " + args + "\" /dev/null", input, seconds, true);
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
