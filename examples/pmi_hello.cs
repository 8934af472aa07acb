// A PMI program: every rank puts a greeting into the job's key-value space, waits for the
// others at a barrier, and prints the greeting that the next rank put. Built beside PrilaBex.dll
// and run by mpiexec (from the project root):
//   mcs -r:bin/PrilaBex.dll -out:bin/pmi_hello.exe examples/pmi_hello.cs
//   MONO_IOMAP=all PRILABEX_DIR=$PWD/bin mono bin/mpiexec.exe -localonly 2 -exitcodes bin/pmi_hello.exe
using System;
using PrilaBex;

class PmiHello
{
    static int Main(string[] args)
    {
        PMI_Client pmi = new PMI_Client();
        // the launcher's work requests (e.g. the GUI's Show Messages) come in on this listener
        ActivePMI_Client active = new ActivePMI_Client();
        active.Listen();
        pmi.Init(active);

        int rank = pmi.rank;
        int size = pmi.size;
        string kvs = pmi.id;
        pmi.KVS_Put(kvs, "greeting" + rank, "hello from rank " + rank);
        pmi.KVS_Commit(kvs);
        pmi.Barrier();
        Console.WriteLine("rank {0} of {1} got: {2}", rank, size, pmi.KVS_Get(kvs, "greeting" + (rank + 1) % size));
        pmi.pmiFinalize();
        return 0;
    }
}
