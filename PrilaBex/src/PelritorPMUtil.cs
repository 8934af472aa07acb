/*
 * Starts the local manager process and returns the port it reports. StartLocalPM redirects all
 * three of the child's standard streams. It then writes the Base64 key on stdin, reads one line
 * back as the port, and retries start-up on one specific native error. Once the port is parsed,
 * two DumpOutputThread instances take over the child's stdout and stderr and read each one until
 * it ends.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace PrilaBex
{
    /// <summary>
    /// Reads one redirected stream of the child until it ends and discards every line. Only a read
    /// exception is reported, through the shared Mpiexec.
    /// </summary>
    class DumpOutputThread
    {
        public Mpiexec mpiexec;
        public StreamReader output;
        public DumpOutputThread(Mpiexec mpiexec, StreamReader output)
        {
            this.mpiexec = mpiexec;
            this.output = output;
        }

        /// <summary>
        /// ReadLine returns null at end of stream, which happens when the child closes the pipe or
        /// exits, and the loop stops there. Reading continuously keeps the pipe drained, so the
        /// child is not held up writing output that no one reads.
        /// </summary>
        public void Run()
        {
            try
            {
                string line = output.ReadLine();
                while (line != null)
                {
                    line = output.ReadLine();
                }
            }
            catch (Exception ex)
            {
                // When mpiexec is null, the exception is dropped without any report.
                if(mpiexec != null) mpiexec.WriteLine("Exception caught reading output: {0}", ex.Message);
            }
        }
    }

    public class PelritorPMUtil
    {
        /// <summary>
        /// Starts PelritorPM.exe beside the entry assembly, sends it the public key as Base64 of
        /// UTF-16 XML on one line, and returns the port number it writes back as its first output
        /// line.
        /// </summary>
        public static int StartLocalPM(Mpiexec mpiexec, SecurityKeys keys)
        {
            Process p = new Process();
            ProcessStartInfo si = new ProcessStartInfo();
            si.ErrorDialog = false;
            si.CreateNoWindow = true;
            si.FileName = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "PelritorPM.exe");
            si.LoadUserProfile = true;
            si.RedirectStandardOutput = true;
            si.RedirectStandardInput = true;
            si.RedirectStandardError = true;
            string public_key_text = Convert.ToBase64String(Encoding.Unicode.GetBytes(keys.PublicKey));
            si.Arguments = "/public_key";
            si.UseShellExecute = false;
            p.StartInfo = si;
            string port_line = "";
            Random rand = null;
            bool success = true;
            string err_msg = "";
            // Allows up to five attempts. A successful start reaches the final break on the first
            // pass, so the loop repeats only through the continue in the Win32Exception handler.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    p.Start();
                    p.StandardInput.WriteLine(public_key_text);
                    port_line = p.StandardOutput.ReadLine();
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // Native error 1723 on attempts 0 to 3 is retried. On the fifth attempt, or
                    // for any other native code, the error text is built from the file name,
                    // message and code, and the loop ends.
                    if (ex.NativeErrorCode == 1723 && i < 4)
                    {
                        if (rand == null)
                        {
                            rand = new Random();
                        }
                        // NextDouble lies in [0, 1), so the pause is 0 to 299 ms; for example, 0.5
                        // gives 150 ms. The Random is created only on the first retry.
                        int delay = (int)(rand.NextDouble() * 300);
                        Thread.Sleep(delay);
                    }
                    else
                    {
                        err_msg = string.Format("Starting '{0}' failed: {1}, error #{2}",si.FileName,ex.Message,ex.NativeErrorCode);
                        success = false;
                        break;
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    err_msg = ex.Message;
                    success = false;
                    break;
                }
                break;
            }
            if(!success)
            {
                // a manager that started is not left running
                try { p.Kill(); } catch {}
                throw new Exception(err_msg);
            }
            // Throws if the first line is not a number, or if the process closed output without
            // writing one (null), and then ends the process.
            int port;
            try
            {
                port = Int32.Parse(port_line);
            }
            catch
            {
                try { p.Kill(); } catch {}
                throw;
            }
            // Stdout keeps being read after the port line, and stderr gets its first reader here.
            DumpOutputThread output_thr = new DumpOutputThread(mpiexec, p.StandardOutput);
            ThreadStart output_ts = new ThreadStart(output_thr.Run);
            // New threads are foreground by default, so while the child keeps either stream open,
            // these readers keep the host process from exiting.
            Thread output_t = new Thread(output_ts);
            output_t.Start();
            DumpOutputThread error_thr = new DumpOutputThread(mpiexec, p.StandardError);
            ThreadStart error_ts = new ThreadStart(error_thr.Run);
            Thread error_t = new Thread(error_ts);
            error_t.Start();
            return port;
        }
    }
}
