/*
 * Bundles state meant for sharing across threads: an object to lock on, an ArrayList for output,
 * and two ManualResetEvents, both created unsignaled so that waiters block until one is set.
 */
using System;

namespace PrilaBex
{
  class OutputStruct
  {
    public Object output_mutex;
    public System.Collections.ArrayList cur_output;
    public System.Threading.ManualResetEvent[] wait_event;

    public OutputStruct()
    {
      output_mutex = new Object();
      cur_output = new System.Collections.ArrayList();
      wait_event = new System.Threading.ManualResetEvent[2];
      wait_event[0] = new System.Threading.ManualResetEvent(false);
      wait_event[1] = new System.Threading.ManualResetEvent(false);
    }
  }
}
