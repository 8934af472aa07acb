using System;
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
        public static PelritorPM_Shell dash = new PelritorPM_Shell();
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
            int oldMode;
            oldMode = SetErrorMode((int)mode);
            return oldMode;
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
            dash.OnStart(args);
            dash.WaitForStop();
        }

        // When the service is started
        protected override void OnStart(string[] args)
        {
            dash.OnStart(args);
        }

        public void OnDebugStop()
        {
            // /stop runs in its own process, so this stops that process's own static shell.
            PelritorPM_Shell.RedirectOutput = false;
            dash.OnStop();
        }

        // When the service is stopped
        protected override void OnStop()
        {
            dash.OnStop();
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
            dash.OnStart(args);
            dash.WaitForStop();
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
            dash.OnStart(args);
            dash.WaitForStop();
        }
    }
}
