using System;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Configuration.Install;

using PrilaBex;

namespace PelritorPM
{
    // Provides methods for the service lifecycle
    public partial class PelritorPM : ServiceBase
    {
        /// <summary>
        /// One static shell shared by every PelritorPM instance in the process, so the service,
        /// console and manager paths all drive the same object.
        /// </summary>
        public static PelritorPM_Shell shell = new PelritorPM_Shell();
        /// <summary>
        /// /start writes its process id and start time here for /stop, which runs in a process
        /// of its own (a named event would not reach another process under Mono; a process id
        /// does, here and on Windows).
        /// </summary>
        private static string pid_file = Path.Combine(Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData), "PrilaBex"), "PelritorPM.pid");
        private System.ComponentModel.IContainer components = null;

        [DllImportAttribute("kernel32.dll")]
        private static extern int SetErrorMode(int newMode);

        [FlagsAttribute]
        public enum ErrorModes
        {
            Default = 0x0,
            FailCriticalErrors = 0x0001,
            NoGpFaultErrorBox = 0x0002,
            NoAlignmentFaultExcept = 0x0004,
            NoOpenFileErrorBox = 0x8000
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            { 
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "PelritorPM";
        }

        /// <summary>
        /// Returns the previous mode. The flags combine bitwise, for example NoGpFaultErrorBox |
        /// FailCriticalErrors | NoOpenFileErrorBox = 0x8003.
        /// </summary>
        public int ChangeErrorMode(ErrorModes mode)
        {
            return SetErrorMode((int)mode);
        }

        public PelritorPM()
        {
            InitializeComponent();
        }

        public void OnDebugStart(string[] args)
        {
            // Console run: output stays on the console, and both flags are set before OnStart.
            PelritorPM_Shell.RedirectOutput = false;
            PelritorPM_Shell.DebugMode = true;
            shell.OnStart(args);
            Directory.CreateDirectory(Path.GetDirectoryName(pid_file));
            File.WriteAllText(pid_file, string.Format("{0} {1}", Process.GetCurrentProcess().Id, Process.GetCurrentProcess().StartTime.Ticks));
            shell.WaitForStop();
        }

        // When the service is started
        protected override void OnStart(string[] args)
        {
            shell.OnStart(args);
        }

        public void OnDebugStop()
        {
            // /stop runs in its own process, so it ends the /start instance named by pid_file, if
            // that process started then, not later with a stale id (Mono reads start times to
            // within a fraction of a second).
            PelritorPM_Shell.RedirectOutput = false;
            string[] id_time = File.ReadAllText(pid_file).Split(' ');
            Process instance = Process.GetProcessById(int.Parse(id_time[0]));
            if (Math.Abs(instance.StartTime.Ticks - long.Parse(id_time[1])) < TimeSpan.TicksPerSecond)
            {
                instance.Kill();
                instance.WaitForExit();
            }
            File.Delete(pid_file);
        }

        // When the service is stopped
        protected override void OnStop()
        {
            shell.OnStop();
        }

        internal void RunManager(string public_key)
        {
            try
            {
                // Turns off the Windows error dialogs so a fault in the manager cannot leave it
                // waiting on a dialog; a failure here is ignored so the manager still starts.
                ChangeErrorMode(ErrorModes.NoGpFaultErrorBox |
                                ErrorModes.FailCriticalErrors |
                                ErrorModes.NoOpenFileErrorBox);
            }
            catch
            {
            }
            string[] args = {public_key};
            // Set before OnStart, as the debug flags are, so it is already in place when the shell
            // starts.
            PelritorPM_Shell.IsManager = true;
            shell.OnStart(args);
            shell.WaitForStop();
        }

        internal void RunManager(string read_handle, string write_handle)
        {
            try
            {
                ChangeErrorMode(ErrorModes.NoGpFaultErrorBox |
                                ErrorModes.FailCriticalErrors |
                                ErrorModes.NoOpenFileErrorBox);
            }
            catch
            {
            }
            string[] args = {read_handle, write_handle};
            PelritorPM_Shell.IsManager = true;
            shell.OnStart(args);
            shell.WaitForStop();
        }
    }
}
