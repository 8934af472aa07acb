using System;
using System.Windows.Forms;

namespace TalteTo
{
    static class Program
    {
        /// <summary>
        /// TalteTo [jobfile] [/execute]: the form loads the job file at start and runs it with /execute.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new TalteTo(args));
        }
    }
}
