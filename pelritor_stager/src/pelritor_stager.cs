using System;
using System.IO;
using System.Collections;
using System.Text;
using PrilaBex;

namespace pelritor_stager
{
    /// <summary>
    /// The directory stager that mpiexec -stage and the GUI start from %PRILABEX_DIR% as one
    /// process group (Mpiexec.GenerateStagingNodes): rank 0 where src is, one rank per clique
    /// leader of the job.
    ///   pelritor_stager.exe src /dest_dir:D [/recursive] /ignore_src [/nopull] [/wc:W]
    /// No shared file system is assumed: the files travel through the group's PMI key-value
    /// space. Rank 0 puts the files of src that match W (sub-directories with /recursive), every
    /// other rank writes them under D, and rank 0 prints the one line the launcher waits for:
    /// READY, or ERROR and the reason. At the end of the job the launcher sends a new line to rank
    /// 0; then, unless /nopull, every other rank hands back the files under D that are new or
    /// changed since the staging, rank 0 writes them into src, and the stagers exit.
    /// /ignore_src: the source rank (rank 0) copies nothing onto itself; without it rank 0 is a
    /// destination too.
    /// Keys (both ends are this program): for a file set "P" (P = "stage" from rank 0,
    /// "pull<rank>" back from a rank), P_count = number of files, P_name<i> = path relative to the
    /// directory, P_chunks<i> = number of parts, P_<i>_<j> = Base64 of the file's bytes in parts
    /// of at most value_length_max characters; error<rank> = why that rank could not stage.
    /// </summary>
    internal class Stager
    {
        static string wildcards = "*.*";
        static bool recursive = false;

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("ERROR usage: pelritor_stager.exe src /dest_dir:D [/recursive] [/ignore_src] [/nopull] [/wc:W]");
                return -1;
            }
            string src = args[0];
            string dest = src;
            bool ignore_src = false;
            bool nopull = false;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith("/dest_dir:"))
                    dest = args[i].Substring(10);
                else if (args[i].StartsWith("/wc:"))
                    wildcards = args[i].Substring(4);
                else if (args[i] == "/recursive")
                    recursive = true;
                else if (args[i] == "/ignore_src")
                    ignore_src = true;
                else if (args[i] == "/nopull")
                    nopull = true;
            }

            PMI_Client pmi = new PMI_Client();
            try
            {
                ActivePMI_Client active = new ActivePMI_Client();
                active.Listen();
                pmi.Init(active);
                int rank = pmi.rank;
                string kvs = pmi.id;

                if (rank == 0)
                    PutFiles(pmi, kvs, "stage", src, ListFiles(src));
                pmi.Barrier();
                // The files under D right after staging; null where this rank staged nothing.
                Hashtable stamps = null;
                if (rank != 0 || !ignore_src)
                {
                    try
                    {
                        GetFiles(pmi, kvs, "stage", dest);
                        stamps = Stamps(dest);
                    }
                    catch (Exception e)
                    {
                        pmi.KVS_Put(kvs, "error" + rank, string.Format("{0}: {1}", Environment.MachineName, e.Message));
                        pmi.KVS_Commit(kvs);
                    }
                }
                pmi.Barrier();

                if (rank == 0)
                {
                    StringBuilder errors = new StringBuilder();
                    for (int r = 0; r < pmi.size; r++)
                    {
                        string error = pmi.KVS_Get(kvs, "error" + r);
                        if (error != null && error.Length > 0)
                            errors.AppendFormat(" rank {0} on {1}", r, error);
                    }
                    Console.WriteLine(errors.Length == 0 ? "READY" : "ERROR staging failed for" + errors.ToString());
                    // The launcher sends a new line (or closes stdin) when the job has ended.
                    Console.ReadLine();
                }
                // Every other rank waits here until the job has ended.
                pmi.Barrier();

                if (!nopull)
                {
                    if (stamps != null)
                        PutFiles(pmi, kvs, "pull" + rank, dest, Changed(dest, stamps));
                    pmi.Barrier();
                    if (rank == 0)
                    {
                        for (int r = 0; r < pmi.size; r++)
                            GetFiles(pmi, kvs, "pull" + r, src);
                    }
                }
                pmi.pmiFinalize();
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR {0}", e.Message);
                return -1;
            }
        }

        /// <summary>
        /// The files of dir matching the wildcards (and in its sub-directories with /recursive),
        /// as paths relative to dir; none when dir does not exist.
        /// </summary>
        static ArrayList ListFiles(string dir)
        {
            ArrayList names = new ArrayList();
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, wildcards, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    names.Add(file.Substring(dir.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            }
            return names;
        }

        static Hashtable Stamps(string dir)
        {
            Hashtable stamps = new Hashtable();
            foreach (string name in ListFiles(dir))
            {
                FileInfo info = new FileInfo(Path.Combine(dir, name));
                stamps[name] = string.Format("{0}:{1}", info.LastWriteTimeUtc.Ticks, info.Length);
            }
            return stamps;
        }

        /// <summary>
        /// The files under dir that are new or changed since stamps was taken.
        /// </summary>
        static ArrayList Changed(string dir, Hashtable stamps)
        {
            ArrayList names = new ArrayList();
            Hashtable now = Stamps(dir);
            foreach (string name in now.Keys)
            {
                if ((string)now[name] != (string)stamps[name])
                    names.Add(name);
            }
            return names;
        }

        static void PutFiles(PMI_Client pmi, string kvs, string prefix, string dir, ArrayList names)
        {
            int max = pmi.value_length_max;
            for (int i = 0; i < names.Count; i++)
            {
                string data = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, (string)names[i])));
                int chunks = (data.Length + max - 1) / max;
                pmi.KVS_Put(kvs, string.Format("{0}_name{1}", prefix, i), (string)names[i]);
                pmi.KVS_Put(kvs, string.Format("{0}_chunks{1}", prefix, i), chunks.ToString());
                for (int j = 0; j < chunks; j++)
                    pmi.KVS_Put(kvs, string.Format("{0}_{1}_{2}", prefix, i, j), data.Substring(j * max, Math.Min(max, data.Length - j * max)));
            }
            pmi.KVS_Put(kvs, prefix + "_count", names.Count.ToString());
            pmi.KVS_Commit(kvs);
        }

        /// <summary>
        /// Writes the file set prefix under dir, creating dir and its sub-directories. A set that
        /// was never put (a missing key reads as null or "") has no files.
        /// </summary>
        static void GetFiles(PMI_Client pmi, string kvs, string prefix, string dir)
        {
            Directory.CreateDirectory(dir);
            string count = pmi.KVS_Get(kvs, prefix + "_count");
            if (count == null || count.Length == 0)
                return;
            for (int i = 0; i < Convert.ToInt32(count); i++)
            {
                string name = pmi.KVS_Get(kvs, string.Format("{0}_name{1}", prefix, i));
                int chunks = Convert.ToInt32(pmi.KVS_Get(kvs, string.Format("{0}_chunks{1}", prefix, i)));
                StringBuilder data = new StringBuilder();
                for (int j = 0; j < chunks; j++)
                    data.Append(pmi.KVS_Get(kvs, string.Format("{0}_{1}_{2}", prefix, i, j)));
                string file = Path.Combine(dir, name);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, Convert.FromBase64String(data.ToString()));
            }
        }
    }
}
