/*
 * Provides the pieces that carry data and keep processes in step in a process launcher. It holds
 * an encrypted, length-framed message channel that is set up by a public-key handshake, and a
 * thread that forwards standard input or queued text to every client session. It also holds the
 * key-value spaces and barriers that processes use to share data and synchronize. A channel pairs
 * a side holding the public key (FromPublicKey or FromPublicKeyString) with a side holding the
 * private key (FromPrivateKey or FromPrivateKeyNoSendPublicKey); the public side picks the
 * symmetric key and IV, and both sides then use the same Read/Write framing. PMI keeps a table of
 * KVS spaces, one domain space shared by all PMI instances plus one id space per instance, and
 * starts spawned process groups on worker threads.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using System.EnterpriseServices;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace PrilaBex {
    /// <summary>
    /// Both peers use the same Stream through one reader and one writer, and every handshake field
    /// and message is preceded by an Int32 length. Once a factory returns, both sides hold an
    /// encryptor and a decryptor built from the same key and IV.
    /// </summary>
    public class SecureMessageStream {
	/// <summary>
	/// Status codes sent as an Int32 by the public-key side in reply to the key hash;
	/// FromPrivateKey switches on them, so both sides must agree on these values.
	/// </summary>
	private const int PUBLIC_KEY_SUCCESS = 0;
	private const int REQUEST_PUBLIC_KEY = 1;
	private const int PUBLIC_KEY_REJECTED = 2;

	private BinaryReader reader;
	private BinaryWriter writer;
	private ICryptoTransform encryptor;
	private ICryptoTransform decryptor;
	private SecurityKeys public_key;
	public SecurityKeys PublicKey {get{return public_key;} set{public_key = value;}}

	/// <summary>
	/// Public-key side of the hashed handshake: it reads the peer's key hash, answers with a status
	/// code, and on success sends the session key and IV. It returns null, with the stream closed,
	/// when the key is unknown and not auto-accepted, or when the key sent cannot be used.
	/// </summary>
	public static SecureMessageStream FromPublicKey(Stream stream) {
	    // The default algorithm here must match the one the private side creates, since only the
	    // key exchange and IV travel, not the algorithm's name.
	    SymmetricAlgorithm symmetricAlgorithm = SymmetricAlgorithm.Create();
	    if (symmetricAlgorithm == null)
		throw new Exception("Unable to create a symmetric encryption algorithm");

	    SecureMessageStream SS = new SecureMessageStream();
	    SS.writer = new BinaryWriter(stream);
	    SS.reader = new BinaryReader(stream);

	    // receive public key hash
	    int bytes;
	    bytes = SS.reader.ReadInt32();
	    byte[] public_key_hash = ReadSized(SS.reader, bytes);
	    // The hash arrives as UTF-16 bytes because FromPrivateKey encodes it with
	    // Encoding.Unicode.
	    string public_key_string = System.Text.Encoding.Unicode.GetString(public_key_hash);
	    // check the database for the key
	    SS.PublicKey = PublicKeyStore.GetPublicKey(public_key_string);
	    if (SS.PublicKey != null) {
		// continue
		SS.writer.Write(PUBLIC_KEY_SUCCESS);
	    } else {
		if (PublicKeyStore.AutoAcceptPublicKeys()) {
		    // request full public key
		    SS.writer.Write(REQUEST_PUBLIC_KEY);
		    bytes = SS.reader.ReadInt32();
		    byte[] public_key = ReadSized(SS.reader, bytes);
		    try {
			// A key that fails to construct or to save lands in the catch, which closes the
			// streams, so the peer sees the connection end instead of a key exchange.
			SS.PublicKey = new SecurityKeys(System.Text.Encoding.Unicode.GetString(public_key));
			// save the key for future authentications if autoauth
			PublicKeyStore.SavePublicKey(SS.PublicKey);
		    } catch {
			SS.writer.Close();
			SS.reader.Close();
			return null;
		    }
		} else {
		    // public key disallowed
		    SS.writer.Write(PUBLIC_KEY_REJECTED);
		    SS.writer.Close();
		    SS.reader.Close();
		    return null;
		}
	    }

	    // send key exchange
	    byte[] exchange = SS.PublicKey.GetKeyExchange(symmetricAlgorithm.Key);
	    SS.writer.Write(exchange.Length);
	    SS.writer.Write(exchange);
	    // send init vector, set up encryptor+decryptor
	    SS.writer.Write(symmetricAlgorithm.IV.Length);
	    SS.writer.Write(symmetricAlgorithm.IV);

	    // Built from the algorithm's own Key and IV properties, the same values just sent to the
	    // peer.
	    SS.encryptor = symmetricAlgorithm.CreateEncryptor();
	    if (SS.encryptor == null) {
		throw new Exception("Unable to create an encryptor.");
	    }

	    SS.decryptor = symmetricAlgorithm.CreateDecryptor();
	    if (SS.decryptor == null) {
		throw new Exception("Unable to create a decryptor.");
	    }

	    return SS;
	}

	/// <summary>
	/// Same key setup as FromPublicKey but without the hash and status exchange; the peer must use
	/// FromPrivateKeyNoSendPublicKey, which expects the key exchange as the first bytes on the
	/// stream.
	/// </summary>
	public static SecureMessageStream FromPublicKeyString(Stream stream, string public_key_string) {
	    SymmetricAlgorithm symmetricAlgorithm = SymmetricAlgorithm.Create();
	    if (symmetricAlgorithm == null)
		throw new Exception("Unable to create a symmetric encryption algorithm");

	    SecureMessageStream SS = new SecureMessageStream();
	    SS.writer = new BinaryWriter(stream);
	    SS.reader = new BinaryReader(stream);

	    SS.PublicKey = SecurityKeys.Create(public_key_string);

	    // send key exchange
	    byte[] exchange = SS.PublicKey.GetKeyExchange(symmetricAlgorithm.Key);
	    SS.writer.Write(exchange.Length);
	    SS.writer.Write(exchange);
	    // send init vector, set up encryptor+decryptor
	    SS.writer.Write(symmetricAlgorithm.IV.Length);
	    SS.writer.Write(symmetricAlgorithm.IV);

	    SS.encryptor = symmetricAlgorithm.CreateEncryptor();
	    if (SS.encryptor == null) {
		throw new Exception("Unable to create an encryptor.");
	    }

	    SS.decryptor = symmetricAlgorithm.CreateDecryptor();
	    if (SS.decryptor == null) {
		throw new Exception("Unable to create a decryptor.");
	    }

	    return SS;
	}

	/// <summary>
	/// Private-key side of the hashed handshake. Its order of writes and reads mirrors
	/// FromPublicKey step for step, so a change to one needs the same change to the other.
	/// </summary>
	public static SecureMessageStream FromPrivateKey(SecurityKeys private_key, Stream stream) {
	    SecureMessageStream SS = new SecureMessageStream();
	    SS.reader = new BinaryReader(stream);
	    SS.writer = new BinaryWriter(stream);

	    // send public key hash
	    byte[] public_key_hash = System.Text.Encoding.Unicode.GetBytes(private_key.Hash);
	    SS.writer.Write(public_key_hash.Length);
	    SS.writer.Write(public_key_hash);

	    int result = SS.reader.ReadInt32();
	    switch (result) {
	    case PUBLIC_KEY_SUCCESS:
		break;
	    // The peer has no stored key and accepts new ones, so the full public key text is sent in
	    // UTF-16 for it to save.
	    case REQUEST_PUBLIC_KEY:
		byte[] public_key = System.Text.Encoding.Unicode.GetBytes(private_key.PublicKey);
		SS.writer.Write(public_key.Length);
		SS.writer.Write(public_key);
		break;
	    case PUBLIC_KEY_REJECTED:
		SS.writer.Close();
		SS.reader.Close();
		return null;
	    }

	    // handle key exchange
	    byte[] exchange;
	    int length;
	    length = SS.reader.ReadInt32();
	    exchange = ReadSized(SS.reader, length);
	    // get initialization vector
	    byte[] iv;
	    length = SS.reader.ReadInt32();
	    iv = ReadSized(SS.reader, length);

	    // The decrypted exchange is the key the public side generated; using it with the received
	    // IV gives transforms that match the peer's.
	    byte[] key = private_key.DecryptKeyExchange(exchange);
	    SymmetricAlgorithm symmetricAlgorithm = SymmetricAlgorithm.Create();
	    if (symmetricAlgorithm == null)
		throw new Exception("Unable to create a symmetric encryption algorithm");
	    SS.encryptor = symmetricAlgorithm.CreateEncryptor(key, iv);
	    if (SS.encryptor == null) {
		throw new Exception("Unable to create an encryptor.");
	    }

	    SS.decryptor = symmetricAlgorithm.CreateDecryptor(key, iv);
	    if (SS.decryptor == null) {
		throw new Exception("Unable to create a decryptor.");
	    }

	    return SS;
	}

	/// <summary>
	/// Counterpart of FromPublicKeyString: reads the key exchange and IV at once, with nothing sent
	/// first.
	/// </summary>
	public static SecureMessageStream FromPrivateKeyNoSendPublicKey(SecurityKeys private_key, Stream stream) {
	    SecureMessageStream SS = new SecureMessageStream();
	    SS.reader = new BinaryReader(stream);
	    SS.writer = new BinaryWriter(stream);

	    int length;
	    // handle key exchange
	    byte[] exchange;
	    length = SS.reader.ReadInt32();
	    exchange = ReadSized(SS.reader, length);
	    // get initialization vector
	    byte[] iv;
	    length = SS.reader.ReadInt32();
	    iv = ReadSized(SS.reader, length);

	    byte[] key = private_key.DecryptKeyExchange(exchange);
	    SymmetricAlgorithm symmetricAlgorithm = SymmetricAlgorithm.Create();
	    if (symmetricAlgorithm == null)
		throw new Exception("Unable to create a symmetric encryption algorithm");
	    SS.encryptor = symmetricAlgorithm.CreateEncryptor(key, iv);
	    if (SS.encryptor == null) {
		throw new Exception("Unable to create an encryptor.");
	    }

	    SS.decryptor = symmetricAlgorithm.CreateDecryptor(key, iv);
	    if (SS.decryptor == null) {
		throw new Exception("Unable to create a decryptor.");
	    }

	    return SS;
	}

	/// <summary>
	/// Reads up to length bytes in chunks of at most 4096 and returns fewer if the stream ends
	/// early. Example: a length of 10000 reads 4096, 4096 and 1808 bytes; a length of 0 gives an
	/// empty array without reading.
	/// </summary>
	private static byte[] ReadSized(BinaryReader source, int length) {
	    if (length < 0)
		throw new Exception(string.Format("Invalid message length {0}", length));
	    MemoryStream data = new MemoryStream();
	    // Sized to the message when it is small, so short fields do not allocate a full 4096-byte
	    // buffer.
	    byte[] chunk = new byte[Math.Min(length, 4096)];
	    while (data.Length < length) {
		int n = source.Read(chunk, 0, (int)Math.Min(chunk.Length, length - data.Length));
		if (n <= 0) break;
		data.Write(chunk, 0, n);
	    }
	    return data.ToArray();
	}

	/// <summary>
	/// Reads one frame (plaintext length, ciphertext length, ciphertext) and decrypts exactly the
	/// plaintext length. The lock stops two readers from taking parts of different frames.
	/// </summary>
	public byte[] Read() {
	    int message_size;
	    int crypt_size;
	    byte[] crypt;
	    lock(reader) {
		crypt_size = reader.ReadInt32();
		message_size = reader.ReadInt32();
		crypt = ReadSized(reader, message_size);
	    }
	    // Padding makes the ciphertext at least as long as the plaintext; for example, 20 bytes
	    // under a 16-byte block cipher give 32 ciphertext bytes. A plaintext length above the
	    // ciphertext length therefore cannot be valid.
	    if (crypt_size < 0 || crypt_size > crypt.Length)
		throw new Exception(string.Format("Invalid decrypted message length {0} for {1} encrypted bytes", crypt_size, crypt.Length));
	    MemoryStream memoryStream = new MemoryStream(crypt);
	    CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

	    byte[] message = new byte[crypt_size];
	    int read_result = cryptoStream.Read(message, 0, crypt_size);
	    if (read_result != crypt_size)
		throw new Exception(string.Format("Expected decrypted message length {0} but {1} bytes read",crypt_size, read_result));
	    try {
		memoryStream.Close();
		cryptoStream.Close();
	    } catch
	    {}
	    return message;		
	}

	/// <summary>
	/// Builds the whole frame in memory and writes it in one locked call, so frames from concurrent
	/// writers cannot interleave.
	/// </summary>
	public void Write(byte[] buffer) {
	    if (buffer == null || buffer.Length == 0) return; // nothing to send
	    MemoryStream memoryStream = new MemoryStream();
	    CryptoStream cryptoStream =
		new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
	    cryptoStream.Write(buffer, 0, buffer.Length);
	    // Pads and emits the last block; without this, the tail of the message would stay inside
	    // the crypto stream.
	    cryptoStream.FlushFinalBlock();
	    byte[] cryptbuffer = memoryStream.ToArray();
	    memoryStream.Close();
	    cryptoStream.Close();

	    memoryStream = new MemoryStream();
	    BinaryWriter buffer_writer = new BinaryWriter(memoryStream);
	    // The field order here must match Read: plaintext length, then ciphertext length, then
	    // ciphertext.
	    buffer_writer.Write(buffer.Length);
	    buffer_writer.Write(cryptbuffer.Length);
	    buffer_writer.Write(cryptbuffer);
	    buffer_writer.Flush();
	    byte[] write_buffer = memoryStream.ToArray();

	    lock(writer) {
		writer.Write(write_buffer);
	    }
	}

	/// <summary>
	/// close the streams
	/// </summary>
	public void Close()
	{
	    writer.Close();
	    reader.Close();
	}
    }

    /// <summary>
    /// handle input to the mpiexec process
    /// </summary>
    public class InputHandling {

	/// <summary>
	/// initialize the input handling class
	/// </summary>
	public InputHandling() {
	    _running = false;
	    _input_queue = null;
	    _input_queue_event = null;
	    _stream = null;
	    _thread = null;
	    _clients = new ArrayList();
	}

	/// <summary>
	/// Runs on the worker thread and forwards text as INPUT messages to every client in _clients.
	/// With a queue (Start()) it drains queued strings each time the event is set. On an
	/// interactive console it sends whole lines, and on any other reader it sends one character at
	/// a time until end of stream. Any exception ends the thread and clears IsRunning.
	/// </summary>
	private void input_thread_fn() {
	    try {
		char[] c = new char[4096];
		int num;
		// One message object is reused for every send, and SetBuffer replaces its contents before
		// each round of sends.
		InputOutputMessage msg  =  new InputOutputMessage();
		msg.io_type = InputOutputMessage.IO_Type.INPUT;
		if (_input_queue != null) {
		    while (true) {
			_input_queue_event.WaitOne();
			// Resetting right after waking means input enqueued after the drain sets the event
			// again, so the next wait picks it up.
			_input_queue_event.Reset();
			// Being woken with an empty queue after Stop is the stop signal: Stop clears the
			// queue and then sets the event. Otherwise the wake was for input already sent.
			if (_input_queue.Count == 0) {
			    if (_stopping) {
				return;
			    }
			    continue;
			}
			while (_input_queue.Count > 0) {
			    object o = _input_queue.Dequeue();
			    int i = 0;
			    // A char item is sent as a one-character message; EnqueueInput itself only adds
			    // strings.
			    if (o is char) {
				c[0] = (char)o;
				i = 1;
			    } else {
				string s = (string)o;
				// Long strings are split into 4096-character messages to fit the buffer; for
				// example, 9000 characters go out as 4096, 4096 and 808.
				while (s.Length > 4096) {
				    for (int j = 0; j < 4096; j++) {
					c[j] = s[j];
				    }
				    msg.SetBuffer(c, 0, 4096);
				    foreach(ClientSession cs in _clients)
				    {
					cs.SendMessage(msg);
				    }
				    s = s.Substring(4096);
				}
				for (int j = 0; j < s.Length; j++) {
				    c[j] = s[j];
				}
				i = s.Length;
			    }
			    // An empty string leaves i at 0, so nothing is sent for it.
			    if (i > 0) {
				msg.SetBuffer(c, 0, i);
				foreach(ClientSession cs in _clients)
				{
				    cs.SendMessage(msg);
				}
			    }
			}
		    }
		} else if (_stream == Console.In && !Console.IsInputRedirected) {
		    // A terminal is read a line at a time: its ReadLine echoes the line and returns it at
		    // Enter, where Mono's one-character reads wait for a further line.
		    string line;
		    while ((line = _stream.ReadLine()) != null) {
			// ReadLine strips the line ending, so a newline is added back before the text is
			// forwarded.
			line += "\n";
			msg.SetBuffer(line.ToCharArray(), 0, line.Length);
			foreach(ClientSession cs in _clients)
			{
			    cs.SendMessage(msg);
			}
		    }
		} else {
		    // Reading one character at a time forwards input as soon as it arrives, instead of
		    // waiting for a 4096-character block; a result of 0 means end of stream.
		    num = _stream.ReadBlock(c, 0, 1);
		    while (num > 0) {
			msg.SetBuffer(c, 0, num);
			foreach(ClientSession cs in _clients)
			{
			    cs.SendMessage(msg);
			}
			num = _stream.ReadBlock(c, 0, 1);
		    }
		}
	    } catch {
		_running = false;
	    }
	}

	/// <summary>
	/// start reading input from the give stream
	/// </summary>
	/// <param name="stream">TextReader</param>
	public void Start(TextReader stream) {
	    // Stop runs first so at most one reader thread exists; _running is set only after the new
	    // thread has started.
	    Stop();
	    _stream = stream;
	    ThreadStart ts = new ThreadStart(this.input_thread_fn);
	    _thread = new Thread(ts);
	    _thread.Start();
	    _running = true;
	}

	/// <summary>
	/// Queue mode, fed by EnqueueInput rather than by a reader. Each call makes a new queue and
	/// event and clears _stopping, so the new thread does not exit on its first empty wake.
	/// </summary>
	public void Start() {
	    Stop();
	    _stopping = false;
	    _input_queue = Queue.Synchronized(new Queue());
	    _input_queue_event = new ManualResetEvent(false);
	    ThreadStart ts = new ThreadStart(this.input_thread_fn);
	    _thread = new Thread(ts);
	    _thread.Start();
	    _running = true;
	}

	/// <summary>
	/// Calls made before Start() find no queue, and their text is dropped.
	/// </summary>
	public void EnqueueInput(string str) {
	    if (_input_queue != null) {
		_input_queue.Enqueue(str);
	    }
	    if (_input_queue_event != null) {
		_input_queue_event.Set();
	    }
	}

	/// <summary>
	/// stop the input reading thread
	/// </summary>
	public void Stop() {
	    // In queue mode the thread is asked to stop through the event and given 5000 ms to return
	    // before Abort. In reader mode it may be blocked in a read, so it is aborted at once.
	    try {
		if (_thread != null) {
		    if (_input_queue != null) {
			_stopping = true;
			// Clearing before setting makes the thread wake to an empty queue, which together with
			// _stopping is its exit condition.
			_input_queue.Clear();
			_input_queue_event.Set();
			if (_thread.Join(5000) == false) {
			    _thread.Abort();
			}
		    } else {
			_thread.Abort();
		    }
		    _thread = null;
		    _running = false;
		}
	    } catch {
		_running = false;
	    }
	}

	/// <summary>
	/// Synchronized wrapper, because EnqueueInput callers and the worker thread use it at the same
	/// time; it stays null in reader mode.
	/// </summary>
	private Queue _input_queue;
	private ManualResetEvent _input_queue_event;
	/// <summary>
	/// Volatile so the worker thread sees the flag that Stop sets before it signals the event.
	/// </summary>
	private volatile bool _stopping;
	private TextReader _stream;
	private ArrayList _clients;
	private Thread _thread;
	private bool _running;

	public bool IsRunning {
	    get {
		return _running;
	    }
	}

	// The input thread enumerates _clients without a lock, so the list is replaced, not changed.
	public void AddClient(ClientSession client) {
	    // The lock serializes concurrent adds and removes, so no change is lost when two callers
	    // copy the list at once.
	    lock(this) {
		ArrayList clients = new ArrayList(_clients);
		clients.Add(client);
		_clients = clients;
	    }
	}

	public void RemoveClient(ClientSession client) {
	    lock(this) {
		ArrayList clients = new ArrayList(_clients);
		clients.Remove(client);
		_clients = clients;
	    }
	}
    }

    /// <summary>
    /// Key and value pair returned by the KVS iterators and passed as preput data to spawned
    /// groups.
    /// </summary>
    public class PMI_Keyval {
	public string key {
	    get { return _key; }
	    set { _key = value; }
	}
        public string val {
	    get { return _val; }
	    set { _val = value; }
	}
	private string _key;
	private string _val;
    }

    /* Key-value space */
    public class KVS {
	public KVS() {
	    // The GUID string makes each space's name unique, and PMI uses that name as the space's
	    // key in its table.
	    name = Guid.NewGuid().ToString();
	    data = new Hashtable();
	    barrier_in_event = new ManualResetEvent(false);
	    barrier_out_event = new ManualResetEvent(false);
	    barrier_count = (-1);
	    barrier_incount = 0;
	}

	/// <summary>
	/// Two-phase barrier. In the first phase, callers wait until barrier_incount reaches the count
	/// set by the first arrival; in the second, each caller leaves in turn and the last one resets
	/// the state and releases them all. Example with a count of 3: the third arrival sets the in
	/// event and all three pass; incount then falls 3, 2, 1, 0, and the caller that reaches 0 opens
	/// the out event.
	/// </summary>
	public void Barrier(int count) {
	    lock(this) {
		/* set the barrier count, or verify the barrier count is the
		 * same as that requested by each process.
		 * barrier_count = -1 if no processes are in the barrier.
		 */
		if (barrier_count == (-1)) {
		    barrier_count = count;
		}
		barrier_incount++;
		if (barrier_incount >= barrier_count) {
		    // The out gate is closed before the in gate opens, so callers that pass the first wait
		    // block at the second until the last one has left.
		    barrier_out_event.Reset();
		    barrier_in_event.Set();
		}
	    }
	    barrier_in_event.WaitOne();

	    lock(this) {
		barrier_incount--;
		if (barrier_incount == 0) {
		    // Back to -1 so the next round takes its count from its first arrival.
		    barrier_count = (-1);
		    barrier_in_event.Reset();
		    barrier_out_event.Set();
		}
	    }
	    barrier_out_event.WaitOne();
	}

	public void Put(string key, string val) {
	    // A put on an existing key replaces its value; a null key throws from the Hashtable.
	    data[key] = val;
	}

	public string Get(string key) {
	    // Returns null for a key that was never put.
	    return (string)data[key];
	}

	public void Remove(string key) {
	    // A missing key, a null key and a key stored with a null value all raise the same
	    // exception.
	    string s = (key == null) ? null : (string)data[key];
	    if (s == null) {
		throw new Exception("Invalid key name");
	    }
	    data.Remove(key);
	}

	/// <summary>
	/// Takes a snapshot of all pairs into a queue and returns the first, and Iter_next dequeues
	/// from that snapshot. Puts made later are not seen until Iter_first runs again, and the order
	/// follows the Hashtable's enumeration, not insertion.
	/// </summary>
	public PMI_Keyval Iter_first() {
	    iter = new Queue();
	    foreach (string key in data.Keys) {
		PMI_Keyval kv = new PMI_Keyval();
		kv.key = key;
		kv.val = (string)data[key];
		iter.Enqueue(kv);
	    }
	    if (iter.Count == 0) {
		return null; /* empty kvs */
	    }
	    return (PMI_Keyval)iter.Dequeue();
	}

	public PMI_Keyval Iter_next() {
	    if (iter == null) {
		return null; /* empty kvs */
	    }
	    if (iter.Count == 0) {
		return null;
	    }
	    return (PMI_Keyval)iter.Dequeue();
	}

	public string Name {
	    get {
		return name;
	    }
	}
	private string name;
	private Hashtable data;
	private ManualResetEvent barrier_in_event;
	private ManualResetEvent barrier_out_event;
	private volatile int barrier_count;
	private volatile int barrier_incount;
	private Queue iter;
    }

    /* Proccess Managment Interface */
    public class PMI {
	public const int ID_MAXLEN = 100;
	public const int NAME_MAXLEN = 100;
	public const int KEY_MAXLEN = 256;
	public const int VALUE_MAXLEN = 32768;

	/// <summary>
	/// Static, so every PMI in the process shares one domain space, and names published through any
	/// instance are visible to all.
	/// </summary>
	private static KVS _domain = new KVS();
	/// <summary>
	/// Per-instance space that Iter_first and Iter_next walk, and where the preput values of a
	/// spawned group go.
	/// </summary>
	private KVS _id;

	private Hashtable kvs;

	private int _nproc;

	public Mpiexec mpiexec;

	/// <summary>
	/// Both the shared domain space and this instance's id space are registered by name, so the
	/// KVS_ calls reach either one through the same table.
	/// </summary>
	public PMI() {
	    _id = new KVS();
	    kvs = new Hashtable();
	    kvs[_domain.Name] = _domain;
	    kvs[_id.Name] = _id;
	    barrier_in_event = new ManualResetEvent(false);
	    barrier_out_event = new ManualResetEvent(false);
	    barrier_incount = 0;
	}

	/* returns _domain */
	public string domain {
	    get {
		return _domain.Name;
	    }
	}

	/* getter: returns _id */
	public string id {
	    get {
		return _id.Name;
	    }
	}

	/* setter and getter: sets _nproc */
	public int nproc {
	    get {
		return _nproc;
	    }
	    set {
		_nproc = value;
	    }
	}

	/* barrier */
	private ManualResetEvent barrier_in_event;
	private ManualResetEvent barrier_out_event;
	private volatile int barrier_incount;
	/// <summary>
	/// Releases callers once barrier_incount reaches nproc; with nproc left at 0, the first caller
	/// passes alone. The lock is on typeof(PMI), which all instances share, while the events and
	/// the count belong to each instance.
	/// </summary>
	public void Barrier() {
	    lock(typeof(PMI)) {
		barrier_incount++;
		if (barrier_incount >= nproc) {
		    barrier_out_event.Reset();
		    barrier_in_event.Set();
		}
	    }
	    barrier_in_event.WaitOne();

	    lock(typeof(PMI)) {
		barrier_incount--;
		if (barrier_incount == 0) {
		    barrier_in_event.Reset();
		    barrier_out_event.Set();
		}
	    }
	    barrier_out_event.WaitOne();
	}

	/// <summary>
	/// The table lock covers only the lookup; the wait runs outside it, so other KVS calls are not
	/// blocked while processes gather.
	/// </summary>
	public void KVS_Barrier(string kvsname, int count) {
	    KVS kvs_data;
	    lock(kvs) {
		kvs_data = (KVS)kvs[kvsname];
	    }
	    kvs_data.Barrier(count);
	}

	public string KVS_Create() {
	    KVS new_kvs = new KVS();
	    string new_kvsname = new_kvs.Name;
	    lock(kvs) {
		kvs[new_kvsname] = new_kvs;
	    }
	    return new_kvsname;
	}

	/// <summary>
	/// Any registered name can be removed, including this instance's domain and id spaces.
	/// </summary>
	public void KVS_Destroy(string kvsname) {
	    KVS kvs_data;
	    lock(kvs) {		
		kvs_data = (KVS)kvs[kvsname];
		if (kvs_data == null) {
		    throw new Exception("Invalid KVS name");
		}
		kvs.Remove(kvsname);
	    }
	}

	public void KVS_Put(string kvs_name, string key, string val) {
	    KVS kvs_data;
	    lock(kvs) {
		kvs_data = (KVS)kvs[kvs_name];
		if (kvs_data == null) {
		    throw new Exception("Invalid KVS name");
		}
		// The domain space is shared by every PMI, so the space itself is locked, as
		// Publish_name does.
		lock(kvs_data) {
		    kvs_data.Put(key, val);
		}
	    }
	}

	/// <summary>
	/// Throws for an unknown space name; a missing key returns null.
	/// </summary>
	public string KVS_Get(string kvs_name, string key) {
	    KVS kvs_data;
	    lock(kvs) {
		kvs_data = (KVS)kvs[kvs_name];
		if (kvs_data == null) {
		    throw new Exception("Invalid KVS name");
		}
	    }
	    return kvs_data.Get(key);
	}

	/// <summary>
	/// Carries the spawn inputs to the worker thread, since a ParameterizedThreadStart accepts a
	/// single object.
	/// </summary>
	private class SpawnCommandThreadArg {
	    public ArrayList nodes;
	    public PMI_Keyval[] preput;
	    public string[] errors;
	    public bool quiet;
	    public ManualResetEvent ready_event;
	}
	/// <summary>
	/// Runs on its own thread for the lifetime of one spawned group. The caller waits on
	/// ready_event, so errors must be filled in and the event set before the long wait for the
	/// group to exit.
	/// </summary>
	public void SpawnCommandThread(object param) {
	    SpawnCommandThreadArg arg = (SpawnCommandThreadArg)param;
	    ArrayList nodes = arg.nodes;
	    PMI_Keyval[] preput = arg.preput;
	    string[] errors = arg.errors;
	    bool quiet = arg.quiet;
	    ManualResetEvent ready_event = arg.ready_event;
	    arg = null; /* free the arg structure */
	    ProcessGroup group = new ProcessGroup(mpiexec);
	    group.QuietAbort = quiet;
	    // Preput pairs go into the new group's own id space before it starts, so its processes can
	    // read them from the outset.
	    if (preput != null && preput.Length > 0) {
		for (int i = 0; i < preput.Length; i++) {
		    group.pmi.KVS_Put(group.pmi.id, preput[i].key, preput[i].val);
		}
	    }
	    preput = null;  /* free the preput key-value pairs */
	    if (group.StartGroup(nodes)) {
		// Success is reported by clearing every error slot; on failure, the group copies its start
		// errors into the same array.
		for (int i = 0; i < errors.Length; i++) {
		    errors[i] = null;
		}
		group.QuietAbort = false;
		ready_event.Set();
	    } else {
		group.GetStartErrors(errors);
		ready_event.Set();
		group.Kill();
	    }
	    // Blocks until the group's processes exit; only then is the group removed from
	    // mpiexec.process_groups.
	    group.WaitForGroupExit();
	    if (mpiexec.global_options.exitcodes) {
		group.PrintExitCodes();
	    }
	    mpiexec.process_groups.Remove(group);
	}
	/// <summary>
	/// Returns once the spawned group has started or failed to start, not when it exits, and errors
	/// is filled in by then. Null commands or an empty node list spawn nothing.
	/// </summary>
	public void Spawn_multiple(string[] commands, string[][] argvs, int[] maxprocs, PMI_Keyval[][] keyvals, PMI_Keyval[] preput, string[] errors, bool quiet) {
	    if (commands != null) {
		ArrayList nodes = null;
		try {
		    nodes = mpiexec.CreateLaunchNodes(commands, argvs, maxprocs, keyvals);
		}
		catch(Exception e) {
		    throw (new Exception("CreateLaunchNodes failed: " + e.Message));
		}

		if (nodes != null && nodes.Count > 0) {
		    // as for the job itself: a -localonly job needs the store's keys, no account
		    int res = mpiexec.global_options.localonly ? mpiexec.GetStore(nodes) : mpiexec.GetStoreAndCredential(nodes);
		    // A non-zero result from either call ends the spawn before any thread is created.
		    if (res != 0) {
			throw (new Exception("Unable to get the user credentials to spawn new processes."));
		    }

		    SpawnCommandThreadArg arg = new SpawnCommandThreadArg();
		    arg.nodes = nodes;
		    arg.preput = preput;
		    arg.errors = errors;
		    arg.quiet = quiet;
		    arg.ready_event = new ManualResetEvent(false);
		    ParameterizedThreadStart pts = new ParameterizedThreadStart(this.SpawnCommandThread);
		    Thread t = new Thread(pts);
		    t.Start(arg);
		    arg.ready_event.WaitOne();
		}
	    }
	}

	/// <summary>
	/// Publish, Unpublish and Lookup all lock the shared domain space, so these calls from
	/// different PMI instances run one at a time. Publishing a name again replaces its port.
	/// </summary>
	public void Publish_name(string service_name, string port) {
	    lock(_domain) {
		_domain.Put(service_name, port);
	    }
	}

	/// <summary>
	/// Throws through KVS.Remove when the name is not published.
	/// </summary>
	public void Unpublish_name(string service_name) {
	    lock(_domain) {
		_domain.Remove(service_name);
	    }
	}

	public string Lookup_name(string service_name) {
	    string port;
	    lock(_domain) {
		port = _domain.Get(service_name);
	    }
	    // Null when the name is not published.
	    return port;
	}

	public void Init(string kvsname, int rank, int size) {
	}

	public void Finalize(string kvsname, int rank) {
	}

	/// <summary>
	/// Walks only this instance's id space, not the domain space.
	/// </summary>
	public PMI_Keyval Iter_first() {
	    return _id.Iter_first();
	}

	public PMI_Keyval Iter_next() {
	    return _id.Iter_next();
	}
    }

    /// <summary>
    /// Listen must come before Accept: Listen opens a port and records the host and port to
    /// advertise, and Accept then waits for exactly one peer.
    /// </summary>
    public class ActivePMI_Client {
	public ActivePMI_Client() {
	    _host = null;
	    _port = 0;
	    _client = null;
	    _listener = null;
	    _session = null;
	}
	public string host {
	    get {
		return _host;
	    }
	}
	public int port {
	    get {
		return _port;
	    }
	}
	public ServerSession session {
	    get {
		return _session;
	    }
	}

	public void Listen() {
	    // Port 0 lets the OS pick a free port, and the chosen port is read back from the bound
	    // endpoint.
	    _listener = new TcpListener(IPAddress.Any, 0);
	    _listener.Start();
	    _port = ((IPEndPoint)_listener.LocalEndpoint).Port;
	    // The machine's host name rather than the bound address, because the listener accepts on
	    // every interface.
	    _host = Dns.GetHostName();
	}
	public void Accept() {
	    // Blocks until a peer connects; the listener is stopped afterwards, so no further
	    // connections are accepted.
	    _client = _listener.AcceptTcpClient();
	    // NoDelay turns off Nagle buffering, so small messages are sent without waiting for more
	    // data.
	    _client.NoDelay = true;
	    _session = new ServerSession(_client, null);
	    _listener.Stop();
	}
	private string _host;
	private int _port;
	private TcpClient _client;
	private TcpListener _listener;
	private ServerSession _session;
    }
}
