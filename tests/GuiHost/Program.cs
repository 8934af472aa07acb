using System;
using System.Threading;

namespace PrilaBex.Tests
{
    /// <summary>
    /// GuiHost.exe BIN first|again [TalteTo's arguments]: runs TalteTo for one GUI test, as Gui.Start
    /// describes, and prints the address of its Gui. It ends when the window is closed, or with its
    /// input (the test run has ended).
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = args[0];
            AppDomain domain = AppDomain.CreateDomain("TalteTo", null, setup);
            Gui gui = (Gui)domain.CreateInstanceFromAndUnwrap(typeof(Gui).Assembly.Location, typeof(Gui).FullName);
            string[] talteto_args = new string[args.Length - 2];
            Array.Copy(args, 2, talteto_args, 0, talteto_args.Length);
            Console.WriteLine(gui.Run(args[0], args[1] == "first", talteto_args));
            new Thread(delegate() { Console.In.ReadToEnd(); Environment.Exit(0); }) { IsBackground = true }.Start();
            gui.WaitClosed();
            // Lets the reply to the test's Dispose reach it.
            Thread.Sleep(500);
            Environment.Exit(0);
        }
    }
}
