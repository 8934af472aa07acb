using System;
using System.Collections;
using System.Threading;
using PrilaBex;

namespace TalteTo
{
    /// <summary>
    /// Drains the job's output queue into the output box. The queue holds text and, once per rank,
    /// the rank's thread when it has ended; after nproc of those the job is over: the exit codes
    /// are printed when asked for and the Execute button is enabled again.
    /// </summary>
    public class OutputQueueWatcher
    {
        public Mpiexec mpiexec;
        public int nproc;
        public TalteTo win;
        public Queue queue;

        public void Run()
        {
            int num_exited = 0;
            while (num_exited < nproc)
            {
                if (!Drain(ref num_exited))
                    Thread.Sleep(50);
            }
            if (mpiexec.global_options.exitcodes)
                win.Invoke(new TalteTo.PrintExitcodesDelegate(win.PrintExitcodes));
            Drain(ref num_exited);
            win.Invoke(new TalteTo.EnableExecuteDelegate(win.EnableExecute));
        }

        /// <summary>
        /// Appends the queued text; returns false when the queue was empty.
        /// </summary>
        bool Drain(ref int num_exited)
        {
            if (queue.Count == 0)
                return false;
            while (queue.Count > 0)
            {
                object o = queue.Dequeue();
                if (o is Thread)
                    num_exited++;
                else if (o is string)
                    win.Invoke(new TalteTo.AppendTextDelegate(win.AppendText), new object[] { o });
            }
            return true;
        }
    }
}
