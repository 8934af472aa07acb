/*
 * Main chooses a mode from the first argument. "/start" runs the shell in the foreground and
 * records the process for "/stop", which is run in a separate process and ends it. "/public_key"
 * starts the manager. Any other first argument, or none, hands the process to the service control
 * manager. Any exception is reduced to one console line.
 */
using System;
using System.ServiceProcess;
using System.Text;

namespace PelritorPM
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
		if (args.Length > 0 && args[0] == "/start")
		{
           	    PelritorPM myService = new PelritorPM();
           	    myService.OnDebugStart(args);
		    return;
		}

		if (args.Length > 0 && args[0] == "/stop")
		{
           	    PelritorPM myService = new PelritorPM();
           	    myService.OnDebugStop();              
		    return;
		}

		if (args.Length > 0 && args[0] == "/public_key")
		{
           	    PelritorPM manager = new PelritorPM();
		    // With three or more arguments, args[1] and args[2] go to the two-handle manager, and
		    // any further arguments are ignored.
		    if (args.Length > 2)
		    {
		        manager.RunManager(args[1], args[2]);
		    }
		    else
		    {
 		        // Without both handle arguments, one line of stdin holds Base64 of UTF-16 text, for
 		        // example "QQA=" gives "A".
 		        string public_key_string = Encoding.Unicode.GetString(Convert.FromBase64String(
			    Console.In.ReadLine().Trim()));
                        manager.RunManager(public_key_string);
		    }
		    return;
		}

		// Reached with no arguments or an unrecognised first argument.
		ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new PelritorPM() };
                ServiceBase.Run(ServicesToRun);
            }
            catch (Exception ex)
            {
                // Only the message is printed, and Main then returns normally.
                Console.WriteLine("Exception caught: {0}", ex.Message);
            }
        }
    }
}
