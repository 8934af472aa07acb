/*
 * Represents one PMI message as a kind (request or result), a name, and a Hashtable of named
 * fields, and converts it to and from a UTF-8 XML document rooted at a pmi element.
 * CreateXmlBuffer drives CreatePMIXml to write the document. FromXmlBuffer and the XmlTextReader
 * constructor drive ReadPMIXml to parse it. Both walk the same switch on the name, so the element
 * order written for each name is exactly the order the reader expects. A pmi_type of client
 * produces a request element; any other value, including null, produces a result element that
 * starts with success and message. Print and PrintRaw write a message out through an Mpiexec
 * object, under one lock shared by every instance.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Net.Sockets;
using System.IO;

namespace PrilaBex
{
    /// <summary>
    /// Derives from Message, which provides the type field and the static Start and Finish helpers
    /// called around the pmi element. Most field values are strings. The spawn and clique counts,
    /// and maxproc, are stored as boxed int, and spawn's quiet flag as bool. The casts in Print and
    /// CreatePMIXml depend on those exact types.
    /// </summary>
    public class PMIMessage : Message
    {
        /// <summary>
        /// Serves both as the value put in the inherited type field and as the name of the root
        /// element that CreatePMIXml writes and ReadPMIXml expects.
        /// </summary>
        public const string TypeString = "pmi";

        /// <summary>
        /// Leaves pmi_type and name null. A message serialized in that state takes the result
        /// branch of CreatePMIXml, because only the exact string client selects the request branch.
        /// </summary>
        public PMIMessage()
        {
            // Sets the inherited type field to the shared constant; pmi_type is a separate value
            // that only this class reads.
            this.type = TypeString;
            this._data = new Hashtable();
        }

        /// <summary>
        /// Parses at once without calling Message.StartXmlReader, so the caller must already have
        /// positioned the reader where the pmi start element comes next. FromXmlBuffer does that
        /// step itself before its own ReadPMIXml call. Content that is malformed or out of order
        /// throws from inside the constructor.
        /// </summary>
        public PMIMessage(XmlTextReader xreader)
        {
            this.type = TypeString;
            this._data = new Hashtable();
            this.ReadPMIXml(xreader);
        }

        /// <summary>
        /// Compared against the string client in every method; any other value, null included, is
        /// treated as a result.
        /// </summary>
        public string pmi_type
        {
            get { return this._pmi_type; }
            set { this._pmi_type = value; }
        }

        /// <summary>
        /// Holds the request or result name that selects which fields are printed, written and
        /// read. A name with no matching case carries no extra fields.
        /// </summary>
        public string name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// The setter stores the given table itself, so later changes made through the caller's
        /// reference show up here. ReadPMIXml clears whichever table is current at the time it
        /// runs.
        /// </summary>
        public Hashtable data
        {
            get { return this._data; }
            set { this._data = value; }
        }

        /// <summary>
        /// Prints a decoded view in which each name lists only the fields its case selects, casting
        /// string fields to string and counts to int. Every instance locks the same PMIMessage type
        /// object, so the lines of one message stay together when several threads print at once.
        /// PrintRaw takes the same lock, so its output does not interleave with Print either.
        /// </summary>
        public void Print(Mpiexec mpiexec)
        {
            lock (typeof(PMIMessage))
            {
                mpiexec.WriteLine("PMI:");
                mpiexec.WriteLine(" pmi_type: {0}", this.pmi_type);
                mpiexec.WriteLine(" name: {0}", this.name);

                // Request and result names overlap (init, lookup, get, iter_first, iter), so the
                // pmi_type test must come first to decide which fields those names carry.
                if (this._pmi_type == "client")
                {
                    switch (this._name)
                    {
                        case "init":
                            {
                                mpiexec.WriteLine(" key: {0}", (string)_data["key"]);
                                break;
                            }

                        case "finalize":
                            {
                                mpiexec.WriteLine(" id: {0}", (string)_data["id"]);
                                mpiexec.WriteLine(" rank: {0}", (string)_data["rank"]);
                                break;
                            }

                        case "publish":
                            {
                                mpiexec.WriteLine(" name: {0}", (string)_data["name"]);
                                mpiexec.WriteLine(" port: {0}", (string)_data["port"]);
                                break;
                            }

                        case "unpublish":
                            {
                                mpiexec.WriteLine(" name: {0}", (string)_data["name"]);
                                break;
                            }

                        case "lookup":
                            {
                                mpiexec.WriteLine(" name: {0}", (string)_data["name"]);
                                break;
                            }

                        case "barrier":
                            {
                                mpiexec.WriteLine(" id: {0}", (string)_data["id"]);
                                break;
                            }

                        case "abort":
                            {
                                mpiexec.WriteLine(" id: {0}", (string)_data["id"]);
                                mpiexec.WriteLine(" rank: {0}", (string)_data["rank"]);
                                mpiexec.WriteLine(" message: {0}", (string)_data["message"]);

                                break;
                            }

                        case "destroy":
                            {
                                mpiexec.WriteLine(" name: {0}", (string)_data["name"]);
                                break;
                            }

                        case "put":
                            {
                                mpiexec.WriteLine(" kvs: {0}", (string)_data["kvs"]);
                                mpiexec.WriteLine(" key: {0}", (string)_data["key"]);
                                mpiexec.WriteLine(" value: {0}", (string)_data["value"]);
                                break;
                            }

                        case "commit":
                            {
                                mpiexec.WriteLine(" kvs: {0}", (string)_data["kvs"]);
                                break;
                            }

                        case "get":
                            {
                                mpiexec.WriteLine(" kvs: {0}", (string)_data["kvs"]);
                                mpiexec.WriteLine(" key: {0}", (string)_data["key"]);
                                break;
                            }

                        case "iter_first":
                            {
                                mpiexec.WriteLine(" kvs: {0}", (string)_data["kvs"]);
                                break;
                            }

                        case "iter":
                            {
                                mpiexec.WriteLine(" kvs: {0}", (string)_data["kvs"]);
                                break;
                            }

                        case "spawn":
                            {
                                // Unboxes the count as an int. A missing key throws
                                // NullReferenceException and a string value throws
                                // InvalidCastException, so a spawn message built in code must
                                // store its counts as int.
                                int preput_count = (int)_data["preput_count"];
                                mpiexec.WriteLine(" preput_count: {0}", preput_count);
                                for (int i = 0; i < preput_count; i++)
                                {
                                    // Preput pairs are flattened into numbered keys; with
                                    // preput_count 2 the loop prints preput_key0, preput_value0,
                                    // preput_key1 and preput_value1.
                                    string preput_key = String.Format("preput_key{0}", i);
                                    string preput_value = String.Format("preput_value{0}", i);
                                    mpiexec.WriteLine(" {0}: {1}", preput_key, (string)_data[preput_key]);
                                    mpiexec.WriteLine(" {0}: {1}", preput_value, (string)_data[preput_value]);
                                }
                                int commands_count = (int)_data["commands_count"];
                                mpiexec.WriteLine(" count: {0}", commands_count);
                                // Each command i owns maxproc{i}, exe{i}, args{i}_count and
                                // keyvals{i}_count, plus their numbered entries. For example,
                                // command 1 with two arguments has args1_arg0 and args1_arg1.
                                for (int i = 0; i < commands_count; i++)
                                {
                                    string maxproc = String.Format("maxproc{0}", i);
                                    // maxproc is held as an int, unlike exe and the arguments, so
                                    // it is unboxed here instead of being cast to string.
                                    mpiexec.WriteLine(" {0}: {1}", maxproc, (int)_data[maxproc]);
                                    mpiexec.WriteLine(" exe{0}: {1}", i, (string)_data[String.Format("exe{0}", i)]);
                                    int args_count = (int)_data[String.Format("args{0}_count", i)];
                                    mpiexec.WriteLine(" args{0}_count: {1}", i, args_count);
                                    for (int j = 0; j < args_count; j++)
                                    {
                                        mpiexec.WriteLine(" args{0}_arg{1}: {2}", i, j, (string)_data[String.Format("args{0}_arg{1}", i, j)]);
                                    }
                                    int keyvals_count = (int)_data[String.Format("keyvals{0}_count", i)];
                                    mpiexec.WriteLine(" keyvals{0}_count: {1}", i, keyvals_count);
                                    for (int j = 0; j < keyvals_count; j++)
                                    {
                                        mpiexec.WriteLine(" keyvals{0}_key{1}: {2}", i, j, (string)_data[String.Format("keyvals{0}_key{1}", i, j)]);
                                        mpiexec.WriteLine(" keyvals{0}_value{1}: {2}", i, j, (string)_data[String.Format("keyvals{0}_value{1}", i, j)]);
                                    }
                                }
                                break;
                            }
                    }
                }
                else
                {
                    // Reached for any pmi_type other than client, including null. It prints only
                    // the name-specific fields; success and message are shown only under the
                    // result name.
                    switch (this._name)
                    {
                        case "init":
                            {
                                mpiexec.WriteLine(" spawned: {0}", (string)_data["spawned"]);
                                mpiexec.WriteLine(" id: {0}", (string)_data["id"]);
                                mpiexec.WriteLine(" domain: {0}", (string)_data["domain"]);
                                mpiexec.WriteLine(" rank: {0}", (string)_data["rank"]);
                                mpiexec.WriteLine(" size: {0}", (string)_data["size"]);
                                mpiexec.WriteLine(" appnum: {0}", (string)_data["appnum"]);
                                break;
                            }

                        case "initialized":
                            {
                                mpiexec.WriteLine(" initialized: {0}", (string)_data["initialized"]);
                                break;
                            }

                        case "size":
                            {
                                mpiexec.WriteLine(" size: {0}", (string)_data["size"]);
                                break;
                            }

                        case "rank":
                            {
                                mpiexec.WriteLine(" rank: {0}", (string)_data["rank"]);
                                break;
                            }

                        case "universe":
                            {
                                mpiexec.WriteLine(" universe: {0}", (string)_data["universe"]);
                                break;
                            }

                        case "appnum":
                            {
                                mpiexec.WriteLine(" appnum: {0}", (string)_data["appnum"]);
                                break;
                            }

                        case "lookup":
                            {
                                mpiexec.WriteLine(" port: {0}", (string)_data["port"]);
                                break;
                            }

                        case "id":
                            {
                                mpiexec.WriteLine(" id: {0}", (string)_data["id"]);
                                break;
                            }

                        case "domain":
                            {
                                mpiexec.WriteLine(" domain: {0}", (string)_data["domain"]);
                                break;
                            }

                        case "id_maxlen":
                            {
                                mpiexec.WriteLine(" id_maxlen: {0}", (string)_data["id_maxlen"]);
                                break;
                            }

                        case "clique_size":
                            {
                                mpiexec.WriteLine(" clique_size: {0}", (string)_data["clique_size"]);
                                break;
                            }

                        case "clique":
                            {
                                // num_ranks is an int, and each member is stored under rank
                                // followed by its index; with num_ranks 3 the keys are rank0,
                                // rank1 and rank2.
                                int num_ranks = (int)_data["num_ranks"];
                                mpiexec.WriteLine(" num_ranks: {0}", num_ranks);
                                for (int i = 0; i < num_ranks; i++)
                                {
                                    string rank = String.Format("rank{0}", i);
                                    mpiexec.WriteLine(" {0}: {1}", rank, (string)_data[rank]);
                                }
                                break;
                            }

                        case "name":
                            {
                                mpiexec.WriteLine(" name: {0}", (string)_data["name"]);
                                break;
                            }

                        case "name_maxlen":
                            {
                                mpiexec.WriteLine(" name_maxlen: {0}", (string)_data["name_maxlen"]);
                                break;
                            }

                        case "key_maxlen":
                            {
                                mpiexec.WriteLine(" key_maxlen: {0}", (string)_data["key_maxlen"]);
                                break;
                            }

                        case "value_maxlen":
                            {
                                mpiexec.WriteLine(" value_maxlen: {0}", (string)_data["value_maxlen"]);
                                break;
                            }

                        case "created":
                            {
                                mpiexec.WriteLine(" name: {0}", (string)_data["name"]);
                                break;
                            }

                        case "get":
                            {
                                mpiexec.WriteLine(" value: {0}", (string)_data["value"]);
                                break;
                            }

                        case "iter_first":
                            {
                                mpiexec.WriteLine(" key: {0}", (string)_data["key"]);
                                mpiexec.WriteLine(" value: {0}", (string)_data["value"]);
                                break;
                            }

                        case "iter":
                            {
                                mpiexec.WriteLine(" key: {0}", (string)_data["key"]);
                                mpiexec.WriteLine(" value: {0}", (string)_data["value"]);
                                break;
                            }

                        case "result":
                            {
                                mpiexec.WriteLine(" success: {0}", (string)_data["success"]);
                                mpiexec.WriteLine(" message: {0}", (string)_data["message"]);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Lists every entry in data without interpreting the name, so it works for any contents,
        /// including int and bool values and names with no case in Print. Hashtable gives no key
        /// order, so the field lines can come out in any order.
        /// </summary>
        public void PrintRaw(Mpiexec mpiexec)
        {
            lock (typeof(PMIMessage))
            {
                mpiexec.WriteLine("PMI:");
                mpiexec.WriteLine(" pmi_type: {0}", this.pmi_type);
                mpiexec.WriteLine(" name: {0}", this.name);

                foreach (string key in data.Keys)
                {
                    mpiexec.WriteLine(" {0}: {1}", key, data[key]);
                }
            }
        }

        /// <summary>
        /// Serializes to a byte array holding a UTF-8 XML document. Close must run before ToArray
        /// because it flushes text the writer still buffers into the stream. A MemoryStream still
        /// returns its bytes after it has been closed.
        /// </summary>
        public override byte[] CreateXmlBuffer()
        {
            MemoryStream stream = new MemoryStream();
            // The writer writes straight into the MemoryStream, so once the writer is closed the
            // stream holds exactly the encoded document.
            XmlTextWriter xwriter = new XmlTextWriter(stream, Encoding.UTF8);
            this.CreatePMIXml(xwriter);
            xwriter.Close();
            // ToArray copies only the bytes written, not the rest of the stream's capacity.
            return stream.ToArray();
        }

        /// <summary>
        /// Replaces this message's contents with those parsed from buffer, which must hold a
        /// complete document in the shape CreateXmlBuffer writes. A missing or out-of-order element
        /// throws XmlException. Because ReadPMIXml clears data before it reads, a failed parse
        /// leaves data holding only the fields read before the failure.
        /// </summary>
        public void FromXmlBuffer(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            XmlTextReader xreader = new XmlTextReader(stream);
            // With no resolver, the reader does not fetch external DTDs or entities that the
            // buffer refers to.
            xreader.XmlResolver = null;
            // These static calls bracket the pmi element on the reading side, as StartXmlWriter
            // and FinishXmlWriter do on the writing side, so the two pairs have to change
            // together.
            Message.StartXmlReader(xreader);
            this.ReadPMIXml(xreader);
            Message.FinishXmlReader(xreader);
            xreader.Close();
        }

        /// <summary>
        /// Writes the pmi element: first type, then a request or result element whose first child
        /// is name, then the fields for that name in a fixed order. ReadPMIXml consumes children
        /// strictly in sequence, so any element added, removed or reordered here must be mirrored
        /// there. A put request, for example, becomes pmi holding type client, then request holding
        /// name put, kvs, key and value.
        /// </summary>
        void CreatePMIXml(XmlTextWriter xwriter)
        {
            // Called before the root element opens, with FinishXmlWriter called after it closes,
            // so anything those helpers write surrounds the pmi element.
            Message.StartXmlWriter(xwriter, PMIMessage.TypeString);

            xwriter.WriteStartElement(PMIMessage.TypeString);
            // type is always the first child of pmi, because ReadPMIXml reads it before choosing
            // which branch to parse.
            xwriter.WriteElementString("type", _pmi_type);

            // Only the exact string client selects the request branch; null or any other value
            // writes a result.
            if (_pmi_type == "client")
            {
                // request opens before name so that name is its first child; the switch below then
                // appends that name's fields inside request.
                xwriter.WriteStartElement("request");
                xwriter.WriteElementString("name", _name);
                // A name with no case writes only the name element, giving a request with no
                // fields.
                switch (_name)
                {
                    case "init":
                        {
                            xwriter.WriteElementString("key", (string)_data["key"]);
                            xwriter.WriteElementString("active_host", (string)_data["active_host"]);
                            xwriter.WriteElementString("active_port", (string)_data["active_port"]);
                            break;
                        }

                    case "finalize":
                        {
                            xwriter.WriteElementString("id", (string)_data["id"]);
                            xwriter.WriteElementString("rank", (string)_data["rank"]);
                            break;
                        }

                    case "publish":
                        {
                            xwriter.WriteElementString("name", (string)_data["name"]);
                            xwriter.WriteElementString("port", (string)_data["port"]);
                            break;
                        }

                    case "unpublish":
                        {
                            xwriter.WriteElementString("name", (string)_data["name"]);
                            break;
                        }

                    case "lookup":
                        {
                            xwriter.WriteElementString("name", (string)_data["name"]);
                            break;
                        }

                    case "barrier":
                        {
                            xwriter.WriteElementString("id", (string)_data["id"]);
                            xwriter.WriteElementString("rank", (string)_data["rank"]);
                            break;
                        }

                    case "abort":
                        {
                            xwriter.WriteElementString("id", (string)_data["id"]);
                            xwriter.WriteElementString("rank", (string)_data["rank"]);
                            // The table key contains a space while the element name uses an
                            // underscore. ReadPMIXml maps exit_code back to the same spaced key,
                            // so the two spellings have to stay paired.
                            xwriter.WriteElementString("exit_code", (string)_data["exit code"]);
                            xwriter.WriteElementString("message", (string)_data["message"]);
                            break;
                        }

                    case "destroy":
                        {
                            xwriter.WriteElementString("name", (string)_data["name"]);
                            break;
                        }

                    case "put":
                        {
                            xwriter.WriteElementString("kvs", (string)_data["kvs"]);
                            xwriter.WriteElementString("key", (string)_data["key"]);
                            xwriter.WriteElementString("value", (string)_data["value"]);
                            break;
                        }

                    case "commit":
                        {
                            xwriter.WriteElementString("kvs", (string)_data["kvs"]);
                            break;
                        }

                    case "get":
                        {
                            xwriter.WriteElementString("kvs", (string)_data["kvs"]);
                            xwriter.WriteElementString("key", (string)_data["key"]);
                            break;
                        }

                    case "iter_first":
                        {
                            xwriter.WriteElementString("kvs", (string)_data["kvs"]);
                            break;
                        }

                    case "iter":
                        {
                            xwriter.WriteElementString("kvs", (string)_data["kvs"]);
                            break;
                        }

                    case "spawn":
                        {
                            // Spawn turns its flattened keys back into nested XML. It writes a
                            // preput element with a count and one keyval per pair, then a commands
                            // element with a count and one command per entry, then quiet. Each
                            // command holds maxproc, exe, an args list and a keyvals list. Every
                            // list writes its count before its items, which lets the reader size
                            // its loops.
                            int preput_count = (int)_data["preput_count"];
                            xwriter.WriteStartElement("preput");
                            // XmlConvert produces text that does not depend on culture, so the
                            // count parses back with XmlConvert.ToInt32 on any machine locale.
                            xwriter.WriteElementString("count", XmlConvert.ToString(preput_count));
                            for (int i = 0; i < preput_count; i++)
                            {
                                xwriter.WriteStartElement("keyval");
                                xwriter.WriteElementString("key", (string)_data[String.Format("preput_key{0}", i)]);
                                xwriter.WriteElementString("value", (string)_data[String.Format("preput_value{0}", i)]);
                                xwriter.WriteEndElement();
                            }
                            xwriter.WriteEndElement();
                            xwriter.WriteStartElement("commands");
                            int commands_count = (int)_data["commands_count"];
                            xwriter.WriteElementString("count", XmlConvert.ToString(commands_count));
                            for (int i = 0; i < commands_count; i++)
                            {
                                xwriter.WriteStartElement("command");
                                // For command 0 this reads maxproc0 and exe0. The nested loops
                                // then read args0_arg0 onward and keyvals0_key0 with
                                // keyvals0_value0 onward.
                                xwriter.WriteElementString("maxproc", XmlConvert.ToString((int)_data[String.Format("maxproc{0}", i)]));
                                xwriter.WriteElementString("exe", (string)_data[String.Format("exe{0}", i)]);
                                xwriter.WriteStartElement("args");
                                int args_count = (int)_data[String.Format("args{0}_count", i)];
                                xwriter.WriteElementString("count", XmlConvert.ToString(args_count));
                                for (int j = 0; j < args_count; j++)
                                {
                                    xwriter.WriteElementString("arg", (string)_data[String.Format("args{0}_arg{1}", i, j)]);
                                }
                                xwriter.WriteEndElement();
                                xwriter.WriteStartElement("keyvals");
                                int keyvals_count = (int)_data[String.Format("keyvals{0}_count", i)];
                                xwriter.WriteElementString("count", XmlConvert.ToString(keyvals_count));
                                for (int j = 0; j < keyvals_count; j++)
                                {
                                    xwriter.WriteStartElement("keyval");
                                    xwriter.WriteElementString("key", (string)_data[String.Format("keyvals{0}_key{1}", i, j)]);
                                    xwriter.WriteElementString("value", (string)_data[String.Format("keyvals{0}_value{1}", i, j)]);
                                    xwriter.WriteEndElement();
                                }
                                xwriter.WriteEndElement();
                                // The first end closes keyvals and the second closes command;
                                // ReadPMIXml consumes them with two ReadEndElement calls in the
                                // same order.
                                xwriter.WriteEndElement();
                            }
                            // Closes commands; quiet follows as a sibling of preput and commands
                            // inside request.
                            xwriter.WriteEndElement();
                            // quiet must be stored as a bool; XmlConvert writes it as true or
                            // false.
                            xwriter.WriteElementString("quiet", XmlConvert.ToString((bool)_data["quiet"]));
                            break;
                        }
                }
                // Closes request, after the name's fields or right after name when no case
                // matched.
                xwriter.WriteEndElement();

            }
            else
            {
                // Every result writes name, success and message before its specific fields, in
                // that order, to match the three reads at the top of ReadPMIXml's result branch.
                xwriter.WriteStartElement("result");
                xwriter.WriteElementString("name", _name);
                xwriter.WriteElementString("success", (string)data["success"]);
                // A null message still gets an empty message element, because the reader always
                // reads message and would throw if the element were absent.
                if (_data["message"] != null)
                {
                    xwriter.WriteElementString("message", (string)_data["message"]);
                }
                else
                {
                    xwriter.WriteElementString("message", "");
                }
                // Result names with no case stop after the three common elements.
                switch (_name)
                {
                    case "init":
                        {
                            xwriter.WriteElementString("spawned", (string)_data["spawned"]);
                            xwriter.WriteElementString("id", (string)_data["id"]);
                            xwriter.WriteElementString("domain", (string)_data["domain"]);
                            xwriter.WriteElementString("rank", (string)_data["rank"]);
                            xwriter.WriteElementString("size", (string)_data["size"]);
                            xwriter.WriteElementString("appnum", (string)_data["appnum"]);
                            break;
                        }

                    case "initialized":
                        {
                            xwriter.WriteElementString("initialized", (string)_data["initialized"]);
                            break;
                        }

                    case "size":
                        {
                            xwriter.WriteElementString("size", (string)_data["size"]);
                            break;
                        }

                    case "rank":
                        {
                            xwriter.WriteElementString("rank", (string)_data["rank"]);
                            break;
                        }

                    case "universe":
                        {
                            xwriter.WriteElementString("universe", (string)_data["universe"]);
                            break;
                        }

                    case "appnum":
                        {
                            xwriter.WriteElementString("appnum", (string)_data["appnum"]);
                            break;
                        }

                    case "lookup":
                        {
                            xwriter.WriteElementString("port", (string)_data["port"]);
                            break;
                        }

                    case "id":
                        {
                            xwriter.WriteElementString("id", (string)_data["id"]);
                            break;
                        }

                    case "domain":
                        {
                            xwriter.WriteElementString("domain", (string)_data["domain"]);
                            break;
                        }

                    case "id_maxlen":
                        {
                            xwriter.WriteElementString("id_maxlen", (string)_data["id_maxlen"]);
                            break;
                        }

                    case "clique_size":
                        {
                            xwriter.WriteElementString("clique_size", (string)_data["clique_size"]);
                            break;
                        }

                    case "clique":
                        {
                            // Ranks are written as elements named rank0, rank1 and so on, so the
                            // element names carry the index. With num_ranks 2 the output is
                            // num_ranks 2, then rank0, then rank1.
                            int num_ranks = (int)_data["num_ranks"];
                            xwriter.WriteElementString("num_ranks", XmlConvert.ToString(num_ranks));
                            for (int i = 0; i < num_ranks; i++)
                            {
                                string rank = String.Format("rank{0}", i);
                                xwriter.WriteElementString(rank, (string)_data[rank]);
                            }
                            break;
                        }

                    case "name":
                        {
                            xwriter.WriteElementString("name", (string)_data["name"]);
                            break;
                        }

                    case "name_maxlen":
                        {
                            xwriter.WriteElementString("name_maxlen", (string)_data["name_maxlen"]);
                            break;
                        }

                    case "key_maxlen":
                        {
                            xwriter.WriteElementString("key_maxlen", (string)_data["key_maxlen"]);
                            break;
                        }

                    case "value_maxlen":
                        {
                            xwriter.WriteElementString("value_maxlen", (string)_data["value_maxlen"]);
                            break;
                        }

                    case "created":
                        {
                            xwriter.WriteElementString("name", (string)_data["name"]);
                            break;
                        }

                    case "get":
                        {
                            xwriter.WriteElementString("value", (string)_data["value"]);
                            break;
                        }

                    case "iter_first":
                        {
                            xwriter.WriteElementString("key", (string)_data["key"]);
                            xwriter.WriteElementString("value", (string)_data["value"]);
                            break;
                        }

                    case "iter":
                        {
                            xwriter.WriteElementString("key", (string)_data["key"]);
                            xwriter.WriteElementString("value", (string)_data["value"]);
                            break;
                        }

                    // The result name writes success and message a second time after the common
                    // pair. ReadPMIXml reads both pairs in the same order, and its second read
                    // overwrites the first in data.
                    case "result":
                        {
                            xwriter.WriteElementString("success", (string)_data["success"]);
                            xwriter.WriteElementString("message", (string)_data["message"]);
                            break;
                        }
                }
                xwriter.WriteEndElement();
            }

            // Closes the root pmi element opened before the branch.
            xwriter.WriteEndElement();

            Message.FinishXmlWriter(xwriter);
        }

        /// <summary>
        /// Parses one pmi element from the reader's current position into this message, replacing
        /// pmi_type, name and all data. Each ReadElementString call requires the next element to
        /// have exactly the given name and throws XmlException otherwise. The input must therefore
        /// follow CreatePMIXml's order element for element. Counts become int values and quiet
        /// becomes a bool, the types that Print and CreatePMIXml cast them to.
        /// </summary>
        public void ReadPMIXml(XmlTextReader xreader)
        {
            // Clearing first means that fields from an earlier message do not linger under keys
            // the new one does not set.
            _data.Clear();

            // ReadStartElement consumes the start tag, leaving the reader on the type element.
            xreader.ReadStartElement(PMIMessage.TypeString);
            // The type string chooses the branch below, just as it does when writing.
            _pmi_type = xreader.ReadElementString("type");

            if (_pmi_type == "client")
            {
                xreader.ReadStartElement("request");
                _name = xreader.ReadElementString("name");
                // An unrecognized request name reads no fields, and the ReadEndElement after the
                // switch then expects the request end tag directly.
                switch (_name)
                {
                    case "init":
                        {
                            _data["key"] = xreader.ReadElementString("key");

                            _data["active_host"] = xreader.ReadElementString("active_host");
                            _data["active_port"] = xreader.ReadElementString("active_port");
                            break;
                        }

                    case "finalize":
                        {
                            _data["id"] = xreader.ReadElementString("id");
                            _data["rank"] = xreader.ReadElementString("rank");
                            break;
                        }

                    case "publish":
                        {
                            _data["name"] = xreader.ReadElementString("name");
                            _data["port"] = xreader.ReadElementString("port");
                            break;
                        }

                    case "unpublish":
                        {
                            _data["name"] = xreader.ReadElementString("name");
                            break;
                        }

                    case "lookup":
                        {
                            _data["name"] = xreader.ReadElementString("name");
                            break;
                        }

                    case "barrier":
                        {
                            _data["id"] = xreader.ReadElementString("id");
                            _data["rank"] = xreader.ReadElementString("rank");
                            break;
                        }

                    case "abort":
                        {
                            _data["id"] = xreader.ReadElementString("id");
                            _data["rank"] = xreader.ReadElementString("rank");
                            // Stores the value under the spaced key that CreatePMIXml reads when
                            // it writes exit_code.
                            _data["exit code"] = xreader.ReadElementString("exit_code");
                            _data["message"] = xreader.ReadElementString("message");
                            break;
                        }

                    case "destroy":
                        {
                            _data["name"] = xreader.ReadElementString("name");
                            break;
                        }

                    case "put":
                        {
                            _data["kvs"] = xreader.ReadElementString("kvs");
                            _data["key"] = xreader.ReadElementString("key");
                            _data["value"] = xreader.ReadElementString("value");
                            break;
                        }

                    case "commit":
                        {
                            _data["kvs"] = xreader.ReadElementString("kvs");
                            break;
                        }

                    case "get":
                        {
                            _data["kvs"] = xreader.ReadElementString("kvs");
                            _data["key"] = xreader.ReadElementString("key");
                            break;
                        }

                    case "iter_first":
                        {
                            _data["kvs"] = xreader.ReadElementString("kvs");
                            break;
                        }

                    case "iter":
                        {
                            _data["kvs"] = xreader.ReadElementString("kvs");
                            break;
                        }

                    case "spawn":
                        {
                            xreader.ReadStartElement("preput");
                            // XmlConvert.ToInt32 throws FormatException on non-numeric text and
                            // OverflowException outside the int range. The count drives the loop.
                            // If it is larger than the number of keyval elements, ReadStartElement
                            // meets the preput end tag and throws. If it is smaller,
                            // ReadEndElement meets a leftover keyval and throws. A count of zero
                            // or below reads no pairs.
                            int preput_count = XmlConvert.ToInt32(xreader.ReadElementString("count"));
                            _data["preput_count"] = preput_count;
                            for (int i = 0; i < preput_count; i++)
                            {
                                xreader.ReadStartElement("keyval");
                                _data[String.Format("preput_key{0}", i)] = xreader.ReadElementString("key");
                                _data[String.Format("preput_value{0}", i)] = xreader.ReadElementString("value");
                                xreader.ReadEndElement();
                            }
                            xreader.ReadEndElement();
                            // commands follows preput directly, and its count element must come
                            // before the first command.
                            xreader.ReadStartElement("commands");
                            int commands_count = XmlConvert.ToInt32(xreader.ReadElementString("count"));
                            _data["commands_count"] = commands_count;
                            for (int i = 0; i < commands_count; i++)
                            {
                                xreader.ReadStartElement("command");
                                // maxproc is converted to int here, to match the int casts used
                                // when printing and writing.
                                _data[String.Format("maxproc{0}", i)] = XmlConvert.ToInt32(xreader.ReadElementString("maxproc"));
                                _data[String.Format("exe{0}", i)] = xreader.ReadElementString("exe");
                                // args and keyvals each start with their own count element, which
                                // is read before the loop that uses it.
                                xreader.ReadStartElement("args");
                                int args_count = XmlConvert.ToInt32(xreader.ReadElementString("count"));
                                _data[String.Format("args{0}_count", i)] = args_count;
                                for (int j = 0; j < args_count; j++)
                                {
                                    // Each arg is a plain element under args, stored as
                                    // args{i}_arg{j}. With i equal to 0 and two arguments, the
                                    // keys are args0_arg0 and args0_arg1.
                                    _data[String.Format("args{0}_arg{1}", i, j)] = xreader.ReadElementString("arg");
                                }
                                xreader.ReadEndElement();
                                xreader.ReadStartElement("keyvals");
                                int keyvals_count = XmlConvert.ToInt32(xreader.ReadElementString("count"));
                                _data[String.Format("keyvals{0}_count", i)] = keyvals_count;
                                for (int j = 0; j < keyvals_count; j++)
                                {
                                    xreader.ReadStartElement("keyval");
                                    _data[String.Format("keyvals{0}_key{1}", i, j)] = xreader.ReadElementString("key");
                                    _data[String.Format("keyvals{0}_value{1}", i, j)] = xreader.ReadElementString("value");
                                    xreader.ReadEndElement();
                                }
                                // These two ends close keyvals and then command, mirroring the two
                                // WriteEndElement calls in CreatePMIXml.
                                xreader.ReadEndElement();
                                xreader.ReadEndElement();

                            }
                            xreader.ReadEndElement();
                            // XmlConvert.ToBoolean accepts true, false, 1 or 0 and throws
                            // FormatException on anything else.
                            _data["quiet"] = XmlConvert.ToBoolean(xreader.ReadElementString("quiet"));
                            break;
                        }
                }
                xreader.ReadEndElement();

            }
            else
            {
                // Taken for every type other than client, so the document must carry a result
                // element at this point.
                xreader.ReadStartElement("result");
                // Unlike the request branch, name here is followed by success and message for
                // every result name, whether or not a case matches.
                _name = xreader.ReadElementString("name");
                _data["success"] = xreader.ReadElementString("success");
                // success and message are kept as plain strings, with no conversion.
                _data["message"] = xreader.ReadElementString("message");
                switch (_name)
                {
                    case "init":
                        {
                            _data["spawned"] = xreader.ReadElementString("spawned");
                            _data["id"] = xreader.ReadElementString("id");
                            _data["domain"] = xreader.ReadElementString("domain");
                            _data["rank"] = xreader.ReadElementString("rank");
                            _data["size"] = xreader.ReadElementString("size");
                            _data["appnum"] = xreader.ReadElementString("appnum");
                            break;
                        }

                    case "initialized":
                        {
                            _data["initialized"] = xreader.ReadElementString("initialized");
                            break;
                        }

                    case "size":
                        {
                            _data["size"] = xreader.ReadElementString("size");
                            break;
                        }

                    case "rank":
                        {
                            _data["rank"] = xreader.ReadElementString("rank");
                            break;
                        }

                    case "universe":
                        {
                            _data["universe"] = xreader.ReadElementString("universe");
                            break;
                        }

                    case "appnum":
                        {
                            _data["appnum"] = xreader.ReadElementString("appnum");
                            break;
                        }

                    case "lookup":
                        {
                            _data["port"] = xreader.ReadElementString("port");
                            break;
                        }

                    case "id":
                        {
                            _data["id"] = xreader.ReadElementString("id");
                            break;
                        }

                    case "domain":
                        {
                            _data["domain"] = xreader.ReadElementString("domain");
                            break;
                        }

                    case "id_maxlen":
                        {
                            _data["id_maxlen"] = xreader.ReadElementString("id_maxlen");
                            break;
                        }

                    case "clique_size":
                        {
                            _data["clique_size"] = xreader.ReadElementString("clique_size");
                            break;
                        }

                    case "clique":
                        {
                            // num_ranks is stored as an int so that Print and CreatePMIXml can
                            // unbox it; a non-numeric value throws FormatException.
                            int num_ranks = XmlConvert.ToInt32(xreader.ReadElementString("num_ranks"));
                            _data["num_ranks"] = num_ranks;
                            for (int i = 0; i < num_ranks; i++)
                            {
                                string rank = String.Format("rank{0}", i);
                                // Each rank is read from an element whose own name is rank
                                // followed by its index, so the rank elements must appear in index
                                // order starting at rank0.
                                _data[rank] = xreader.ReadElementString(rank);
                            }
                            break;
                        }

                    case "name":
                        {
                            _data["name"] = xreader.ReadElementString("name");
                            break;
                        }

                    case "name_maxlen":
                        {
                            _data["name_maxlen"] = xreader.ReadElementString("name_maxlen");
                            break;
                        }

                    case "key_maxlen":
                        {
                            _data["key_maxlen"] = xreader.ReadElementString("key_maxlen");
                            break;
                        }

                    case "value_maxlen":
                        {
                            _data["value_maxlen"] = xreader.ReadElementString("value_maxlen");
                            break;
                        }

                    case "created":
                        {
                            _data["name"] = xreader.ReadElementString("name");
                            break;
                        }

                    case "get":
                        {
                            _data["value"] = xreader.ReadElementString("value");
                            break;
                        }

                    case "iter_first":
                        {
                            _data["key"] = xreader.ReadElementString("key");
                            _data["value"] = xreader.ReadElementString("value");
                            break;
                        }

                    case "iter":
                        {
                            _data["key"] = xreader.ReadElementString("key");
                            _data["value"] = xreader.ReadElementString("value");
                            break;
                        }

                    case "result":
                        {
                            // Overwrites the success and message read above with the second pair
                            // that CreatePMIXml writes for this name.
                            _data["success"] = xreader.ReadElementString("success");
                            _data["message"] = xreader.ReadElementString("message");
                            break;
                        }
                }
                // Closes result; the ReadEndElement below then closes pmi and leaves the reader
                // just past this message.
                xreader.ReadEndElement();
            }

            xreader.ReadEndElement();
        }

        /// <summary>
        /// The string client marks a request and anything else marks a result; ReadPMIXml sets it
        /// from the type element.
        /// </summary>
        private string _pmi_type;
        /// <summary>
        /// Request or result name, used as the switch key in Print, CreatePMIXml and ReadPMIXml.
        /// </summary>
        private string _name;
        /// <summary>
        /// Field values keyed by name, with list entries flattened into numbered keys. Both
        /// constructors create it empty, and ReadPMIXml clears it before filling it.
        /// </summary>
        private Hashtable _data;
    }
}
