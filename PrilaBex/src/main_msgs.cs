/*
 * Defines the XML wire messages, each a subclass of Message, that turn their fields into a UTF-8
 * XML byte buffer and parse them back. CreateXmlBuffer runs the class's private writer into a
 * MemoryStream, with the fields bracketed by StartXmlWriter and FinishXmlWriter. FromXmlBuffer
 * wraps the bytes in an XmlTextReader and calls StartXmlReader, the class's public Read...Xml
 * method, then FinishXmlReader. ReadElementString consumes elements strictly in sequence, so each
 * reader must ask for elements in exactly the order its writer emits them. The version,
 * impersonation, reconnect and launch messages nest their fields in an extra element named after
 * TypeString; the others write fields directly between the start and finish calls.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;

namespace PrilaBex {

/// <summary>
/// Carries three integer version parts plus free text, nested inside a &lt;version&gt; element.
/// </summary>
public class VersionMessage:Message {
    public const string TypeString = "version";
    private int _major;
    private int _minor;
    private int _sub_minor;
    private string _extra;
    
    /// <summary>
    /// Leaves the integers at 0 and extra null. A null extra is written as an empty element and
    /// reads back as an empty string, not null.
    /// </summary>
    public VersionMessage() {
        type = TypeString;
    }
    
    public VersionMessage(int major, int minor, int sub_minor, string extra) {
        type = TypeString;
        _major = major;
        _minor = minor;
        _sub_minor = sub_minor;
        _extra = extra;
    }
    
    /// <summary>
    /// Calls ReadVersionXml without StartXmlReader, so the caller must already have the reader
    /// positioned at the &lt;version&gt; element.
    /// </summary>
    public VersionMessage(XmlTextReader xreader) {
        type = TypeString;
        ReadVersionXml(xreader);
    }
    
    public int major {
        get {
            return _major;
        }
        set {
            _major = value;
        }
    }
    
    public int minor {
        get {
            return _minor;
        }
        set {
            _minor = value;
        }
    }
    
    public int sub_minor {
        get {
            return _sub_minor;
        }
        set {
            _sub_minor = value;
        }
    }
    
    public string extra {
        get {
            return _extra;
        }
        set {
            _extra = value;
        }
    }
    
    /// <summary>
    /// Closing the writer flushes its buffered output into the stream before ToArray copies it.
    /// MemoryStream.ToArray still works after Close has closed the stream.
    /// </summary>
    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateVersionXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    /// <summary>
    /// Sequence matters: StartXmlReader must consume whatever StartXmlWriter wrote before
    /// ReadVersionXml looks for &lt;version&gt;, and FinishXmlReader handles what follows it.
    /// </summary>
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        // With no resolver, external DTDs or entities referenced by the buffer are not fetched
        // while reading.
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadVersionXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }
    
    /// <summary>
    /// Element order here (major, minor, sub_minor, extra) is the order ReadVersionXml requires.
    /// </summary>
    private void CreateVersionXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);
        xwriter.WriteStartElement(TypeString);
        
        // XmlConvert produces culture-independent text (for example -3 becomes "-3"), which
        // XmlConvert.ToInt32 on the reading side parses the same way under any locale.
        xwriter.WriteElementString("major", 
                                   XmlConvert.ToString(_major));
        
        xwriter.WriteElementString("minor",
                                   XmlConvert.ToString(_minor));
        
        xwriter.WriteElementString("sub_minor", 
                                   XmlConvert.ToString(_sub_minor));

        xwriter.WriteElementString("extra",
                                   _extra);
        
        xwriter.WriteEndElement();
        FinishXmlWriter(xwriter);
    }
    
    /// <summary>
    /// ReadStartElement throws XmlException if the current element is not &lt;version&gt;. A
    /// non-integer in a later field makes ToInt32 throw FormatException after earlier fields have
    /// already been overwritten.
    /// </summary>
    public void ReadVersionXml(XmlTextReader xreader) {
        xreader.ReadStartElement(TypeString);
        
        _major = XmlConvert.ToInt32(xreader.ReadElementString("major"));
        _minor = XmlConvert.ToInt32(xreader.ReadElementString("minor"));
        _sub_minor = XmlConvert.ToInt32(xreader.ReadElementString("sub_minor"));
        _extra = xreader.ReadElementString("extra");
        
        xreader.ReadEndElement();
    }
}

/// <summary>
/// Sends an impersonation mode by name; account and password travel only when the mode is Password.
/// </summary>
public class ImpersonationMessage:Message {
    public const string TypeString = "impersonation";
    private Session.ImpersonationType _impersonation_type;
    private string _account;
    private string _password;
    
    /// <summary>
    /// Starts in mode None with no account or password, so only the mode element is written.
    /// </summary>
    public ImpersonationMessage() {
        type = TypeString;
        _impersonation_type = Session.ImpersonationType.None;
    }

    /// <summary>
    /// Supplying credentials implies Password mode, so both credential elements get serialized.
    /// </summary>
    public ImpersonationMessage(string account,
                                string password) {
        type = TypeString;
        _impersonation_type = Session.ImpersonationType.Password;
        _account = account;
        _password = password;
    }
    
    public ImpersonationMessage(XmlTextReader xreader):base() {
        type = TypeString;
        ReadImpersonationXml(xreader);
    }

    public Session.ImpersonationType impersonation_type {
        get { return _impersonation_type; }
        set { _impersonation_type = value; }
    }

    public string account {
        get { return _account; }
        set { _account = value; }
    }

    public string password {
        get { return _password; }
        set { _password = value; }
    }

    
    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateImpersonationXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadImpersonationXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }

    
    private void CreateImpersonationXml(XmlTextWriter xwriter) {
        // Starting from "None" means an enum value outside the five cases below is serialized as
        // "None".
        string tmp="None";

        StartXmlWriter(xwriter, TypeString);
        xwriter.WriteStartElement(TypeString);
        
        switch(_impersonation_type) {
            case Session.ImpersonationType.None: tmp = "None"; break;
            case Session.ImpersonationType.Delegate: tmp = "Delegate"; break;
            case Session.ImpersonationType.Identify: tmp = "Identify"; break;
            case Session.ImpersonationType.Impersonate: tmp = "Impersonate"; break;
            case Session.ImpersonationType.Password: tmp = "Password"; break;
        }
        xwriter.WriteElementString("impersonation_type", tmp);
        // Only Password mode writes the credential elements; ReadImpersonationXml uses the same
        // test to decide whether to read them, keeping both sides in step.
        if(_impersonation_type == Session.ImpersonationType.Password) {
            xwriter.WriteElementString("account", _account);
            xwriter.WriteElementString("password", _password);
        }

        xwriter.WriteEndElement();
        FinishXmlWriter(xwriter);
    }
    
    /// <summary>
    /// Reads the mode, then the credentials only when that mode is Password.
    /// </summary>
    public void ReadImpersonationXml(XmlTextReader xreader) {
        xreader.ReadStartElement(TypeString);
        string tmp;
        tmp = xreader.ReadElementString("impersonation_type");
        // An unrecognised mode string matches no case, so _impersonation_type keeps whatever value
        // it held before this call.
        switch(tmp) {
            case "None": _impersonation_type = Session.ImpersonationType.None; break;
            case "Delegate": _impersonation_type = Session.ImpersonationType.Delegate; break;
            case "Identify": _impersonation_type = Session.ImpersonationType.Identify; break;
            case "Impersonate": _impersonation_type = Session.ImpersonationType.Impersonate; break;
            case "Password": _impersonation_type = Session.ImpersonationType.Password; break;
        }
        // When the mode is not Password, _account and _password are not touched and keep any
        // earlier values.
        if(_impersonation_type == Session.ImpersonationType.Password) {
            _account = xreader.ReadElementString("account");
            _password = xreader.ReadElementString("password");
        }

        xreader.ReadEndElement();
    }
}

/// <summary>
/// Asks the peer to reconnect to a host and port, both nested inside a &lt;reconnect&gt; element.
/// </summary>
public class ReconnectRequestMessage:Message {
    public const string TypeString = "reconnect";
    private string _host;
    private int _port;

    public ReconnectRequestMessage() {
        type = TypeString;
    }
    
    
    public ReconnectRequestMessage(string host, int port) {
        type = TypeString;
        _host = host;
        _port = port;
    }
    
    public ReconnectRequestMessage(XmlTextReader xreader) {
        type = TypeString;
        ReadReconnectRequestXml(xreader);
    }
    
    public string host {
        get { return _host; }
        set { _host = value; }
    }

    public int port {
        get { return _port; }
        set { _port = value; }
    }
    
    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateReconnectRequestXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadReconnectRequestXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }
    
    private void CreateReconnectRequestXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);        
        xwriter.WriteStartElement(TypeString);

        xwriter.WriteElementString("host", _host);
        // The port goes out as invariant integer text; ReadReconnectRequestXml reads host first,
        // then port, matching this order.
        xwriter.WriteElementString("port", XmlConvert.ToString(_port));
        
        xwriter.WriteEndElement();
        FinishXmlWriter(xwriter);
    }
    
    /// <summary>
    /// A port that is not an integer makes ToInt32 throw FormatException after _host has already
    /// been set.
    /// </summary>
    public void ReadReconnectRequestXml(XmlTextReader xreader) {
        xreader.ReadStartElement(TypeString);
        
        _host = xreader.ReadElementString("host");
        _port = XmlConvert.ToInt32(xreader.ReadElementString("port"));
        
        xreader.ReadEndElement();
    }
}

/// <summary>
/// Describes a process launch: path, executable, ordered arguments, working directory, environment
/// and drive mappings (both string-to-string tables), and two priority numbers.
/// </summary>
public class LaunchMessage:Message {
    public const string TypeString = "launch";
    
    public string path;
    public string exe;
    public ArrayList args;
    public string dir;
    public Hashtable env;
    public Hashtable map;
    public int priority_class;
    public int priority_thread;
    
    /// <summary>
    /// Sets priorities to 2 and 3 and replaces the three collections with fresh empty ones. Read
    /// paths call it so parsed entries never mix with earlier ones.
    /// </summary>
    void Initialize() {
        priority_class = 2;
        priority_thread = 3;
        args = new ArrayList();
        env = new Hashtable();
        map = new Hashtable();
    }
    
    public LaunchMessage() {
        type = TypeString;
        Initialize();
    }
    
    /// <summary>
    /// Initialize runs here and again at the start of ReadLaunchXml; the second call is harmless
    /// because the collections are still empty.
    /// </summary>
    public LaunchMessage(XmlTextReader xreader) {
        type = TypeString;
        Initialize();
        ReadLaunchXml(xreader);
    }
    
    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateLaunchXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadLaunchXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }
    
    /// <summary>
    /// Each collection is written as a count followed by its items, because ReadLaunchXml reads
    /// exactly that many items rather than scanning to the end tag.
    /// </summary>
    private void CreateLaunchXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);
        xwriter.WriteStartElement(TypeString);
        
        // A null path, exe or dir is written as an empty element and reads back as an empty
        // string.
        xwriter.WriteElementString("path", path);
        xwriter.WriteElementString("executable", exe);
        xwriter.WriteStartElement("args");
        // For example, args ["-n", "4"] becomes count 2 followed by two <arg> elements in list
        // order.
        xwriter.WriteElementString("count", XmlConvert.ToString(args.Count));
        // The foreach casts each entry to string, so a non-string object in args throws
        // InvalidCastException here.
        foreach(string arg in args)
            xwriter.WriteElementString("arg", arg);

        xwriter.WriteEndElement();
        
        xwriter.WriteElementString("wdir", dir);
        
        xwriter.WriteStartElement("environment");
        xwriter.WriteElementString("count", XmlConvert.ToString(env.Count));
        // Hashtable enumeration order is unspecified, so <env> entries appear in arbitrary order.
        // The reader rebuilds a Hashtable, so that order does not affect the result.
        foreach(string key in env.Keys) {
            xwriter.WriteStartElement("env");
            xwriter.WriteElementString("name", key);
            xwriter.WriteElementString("value", (string)env[key]);
            xwriter.WriteEndElement();
        }
        xwriter.WriteEndElement();

        xwriter.WriteStartElement("drive_mappings");
        xwriter.WriteElementString("count", XmlConvert.ToString(map.Count));
        // Drive mappings use the same count-then-entries layout as the environment, with the key
        // as the drive and the value as the share.
        foreach(string key in map.Keys) {
            xwriter.WriteStartElement("map");
            xwriter.WriteElementString("drive", key);
            xwriter.WriteElementString("share", (string)map[key]);
            xwriter.WriteEndElement();
        }
        xwriter.WriteEndElement();

        xwriter.WriteElementString("priority_class", XmlConvert.ToString(priority_class));
        xwriter.WriteElementString("priority_thread", XmlConvert.ToString(priority_thread));
        
        xwriter.WriteEndElement();
        FinishXmlWriter(xwriter);
    }
    
    /// <summary>
    /// Calling Initialize first means a second read into the same object replaces args, env and map
    /// instead of appending to them, and priorities fall back to 2 and 3 until parsed.
    /// </summary>
    public void ReadLaunchXml(XmlTextReader xreader) {
        Initialize();

        xreader.ReadStartElement(TypeString);
        
        path = xreader.ReadElementString("path");
        exe = xreader.ReadElementString("executable");
        
        xreader.ReadStartElement("args");
        // The stored count drives the loop. If it exceeds the number of <arg> elements,
        // ReadElementString throws; if it is smaller, ReadEndElement meets a leftover <arg> and
        // throws.
        int count = XmlConvert.ToInt32(xreader.ReadElementString("count"));
        for(int i=0; i<count; i++)
            args.Add(xreader.ReadElementString("arg"));
        xreader.ReadEndElement();
        
        dir = xreader.ReadElementString("wdir");
        
        xreader.ReadStartElement("environment");
        count = XmlConvert.ToInt32(xreader.ReadElementString("count"));
        for(int i=0; i<count; i++) {
            xreader.ReadStartElement("env");
            string key = xreader.ReadElementString("name");
            string val = xreader.ReadElementString("value");
            // Indexer assignment lets a repeated name overwrite the earlier value, so env can end
            // up with fewer entries than the count said. For example, names A, B, A give two keys,
            // with the last A's value.
            env[key] = val;
            xreader.ReadEndElement();
        }
        xreader.ReadEndElement();

        xreader.ReadStartElement("drive_mappings");
        count = XmlConvert.ToInt32(xreader.ReadElementString("count"));
        for(int i=0; i<count; i++) {
            xreader.ReadStartElement("map");
            string key = xreader.ReadElementString("drive");
            string val = xreader.ReadElementString("share");
            // Same overwrite rule as the environment: a repeated drive keeps only its last share.
            map[key] = val;
            xreader.ReadEndElement();
        }
        xreader.ReadEndElement();

        // Priorities are read last, after the drive_mappings end tag, matching the writer's order.
        priority_class = XmlConvert.ToInt32(xreader.ReadElementString("priority_class"));
        priority_thread = XmlConvert.ToInt32(xreader.ReadElementString("priority_thread"));
        
        xreader.ReadEndElement();
    }

    /// <summary>
    /// Locking on the LaunchMessage type object serialises Print calls across all instances, so two
    /// concurrent launches do not interleave their lines with each other.
    /// </summary>
    public void Print(Mpiexec mpiexec) {
        lock(typeof(LaunchMessage)) {
            mpiexec.WriteLine("Launch:");
            if(exe != null)                 mpiexec.WriteLine(" exe: {0}", exe);
            if(args != null) {
                mpiexec.Write(" args: ");
                // Every argument is followed by ", ", so args [a, b] print as " args: a, b, " with
                // a trailing separator.
                foreach(string arg in args) mpiexec.Write("{0}, ", arg);
                mpiexec.WriteLine();
            }
            if(path != null)                mpiexec.WriteLine(" path: {0}", path);
            if(dir != null)                 mpiexec.WriteLine(" dir: {0}", dir);
            foreach(string key in env.Keys) mpiexec.WriteLine(" env: {0} = {1}", key, env[key]);
            foreach(string key in map.Keys) mpiexec.WriteLine(" map: {0}:{1}", key, map[key]);
            // Printed as class:thread; a freshly initialised message shows "2:3".
            mpiexec.WriteLine(" priority: {0}:{1}", priority_class, priority_thread);
        }
    }
}

/// <summary>
/// Has no fields; its buffer holds only what StartXmlWriter and FinishXmlWriter emit around
/// nothing.
/// </summary>
public class QuitMessage:Message {
    public const string TypeString = "quit";

    public QuitMessage():base() {
        type = TypeString;
    }
        
    public QuitMessage(XmlTextReader xreader):base() {
        type = TypeString;
        ReadQuitXml(xreader);
    }

    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateQuitXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadQuitXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }

    /// <summary>
    /// Nothing is written between the start and finish calls, so the quit message carries only its
    /// header and trailer.
    /// </summary>
    private void CreateQuitXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);
        
        
        FinishXmlWriter(xwriter);
    }
    
    /// <summary>
    /// Consumes nothing, leaving the reader where StartXmlReader left it for FinishXmlReader.
    /// </summary>
    public void ReadQuitXml(XmlTextReader xreader) {
    }
}

/// <summary>
/// Carries one exit code, written straight after StartXmlWriter without a wrapping element.
/// </summary>
public class AbortProcessMessage:Message {
    public const string TypeString = "abort_process";
    /// <summary>
    /// Defaults to 0 when not set before serialising.
    /// </summary>
    public int exit_code;
    
    public AbortProcessMessage() {
        type = TypeString;
    }
        
    public AbortProcessMessage(XmlTextReader xreader) {
        type = TypeString;
        ReadAbortProcessXml(xreader);
    }

    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateAbortProcessXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadAbortProcessXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }

    private void CreateAbortProcessXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);
        xwriter.WriteElementString("exit_code", XmlConvert.ToString(exit_code));
        FinishXmlWriter(xwriter);
    }
    
    /// <summary>
    /// There is no ReadStartElement here, so this relies on StartXmlReader, or the caller of the
    /// reader constructor, to leave the reader at &lt;exit_code&gt;.
    /// </summary>
    public void ReadAbortProcessXml(XmlTextReader xreader) {
        exit_code = XmlConvert.ToInt32(xreader.ReadElementString("exit_code"));
    }
}

/// <summary>
/// Sends the challenge bytes as base64 text in a &lt;data&gt; element.
/// </summary>
public class ChallengeMessage:Message {
    public const string TypeString = "challenge";
    public string version;
    public byte[] challenge;
    
    public ChallengeMessage() {
        type = TypeString;
    }
    
    public ChallengeMessage(XmlTextReader xreader) {
        type = TypeString;
        ReadChallengeXml(xreader);
    }

    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateChallengeXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadChallengeXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }

    private void CreateChallengeXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);
        
        xwriter.WriteStartElement("data");
        // WriteBase64 reads challenge.Length, so challenge must be set before serialising. Three
        // bytes, for example, become four base64 characters.
        xwriter.WriteBase64(challenge, 0, challenge.Length);
        xwriter.WriteEndElement();

        FinishXmlWriter(xwriter);
    }
    
    public void ReadChallengeXml(XmlTextReader xreader) {
        // Convert.FromBase64String decodes the element text back to the original bytes and throws
        // FormatException on malformed base64.
        challenge = Convert.FromBase64String(xreader.ReadElementString("data"));
    }
}

/// <summary>
/// Same layout as the challenge: one byte array carried as base64 in &lt;data&gt;.
/// </summary>
public class ResponseMessage:Message {
    public const string TypeString = "response";
    public byte[] response;
    
    public ResponseMessage() {
        type = TypeString;
    }
    
    public ResponseMessage(XmlTextReader xreader) {
        type = TypeString;
        ReadResponseXml(xreader);
    }

    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateResponseXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadResponseXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }

    private void CreateResponseXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);
        
        xwriter.WriteStartElement("data");
        // response must be non-null here because its Length is read; an empty array produces an
        // empty <data> element.
        xwriter.WriteBase64(response, 0, response.Length);
        xwriter.WriteEndElement();

        FinishXmlWriter(xwriter);
    }
    
    public void ReadResponseXml(XmlTextReader xreader) {
        // An empty <data> element decodes to a zero-length array.
        response = Convert.FromBase64String(xreader.ReadElementString("data"));
    }
}

/// <summary>
/// Reports a process's exit code followed by a text message.
/// </summary>
public class ProcessExitMessage:Message {
    public const string TypeString = "exit";
    public string message;
    public int exit_code;

    public ProcessExitMessage() {
        type = TypeString;
    }
    
    public ProcessExitMessage(XmlTextReader xreader) {
        type = TypeString;
        ReadProcessExitXml(xreader);
    }

    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateProcessExitXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadProcessExitXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }

    private void CreateProcessExitXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);
        xwriter.WriteElementString("exit_code", XmlConvert.ToString(exit_code));

        // Replaces null with "" on the object itself, so after CreateXmlBuffer the message field
        // is "" rather than null.
        if(message == null)
            message = "";
        
        xwriter.WriteElementString("message", message);
        FinishXmlWriter(xwriter);
    }
    
    /// <summary>
    /// Reads exit_code then message, the same order the writer uses; no wrapping element is
    /// expected.
    /// </summary>
    public void ReadProcessExitXml(XmlTextReader xreader) {
            exit_code = XmlConvert.ToInt32(xreader.ReadElementString("exit_code"));
            message = xreader.ReadElementString("message");
    }
}

/// <summary>
/// Carries a chunk of process input, output or error as raw bytes in base64, tagged with which
/// stream it belongs to.
/// </summary>
public class InputOutputMessage:Message {
    public const string TypeString = "input_output";
    public IO_Type io_type;
    
    /// <summary>
    /// Raw bytes that go out on the wire; the Buffer property and the SetBuffer overloads fill it.
    /// </summary>
    private byte[] buffer;
    
    /// <summary>
    /// Every get decodes a new char array from the bytes, and every set encodes the chars as UTF-8.
    /// Bytes that are not valid UTF-8 decode to replacement characters.
    /// </summary>
    public char[] Buffer {
        get {
            return System.Text.Encoding.UTF8.GetChars(buffer);
        }
        set {
            buffer = System.Text.Encoding.UTF8.GetBytes(value);
        }
    }

    /// <summary>
    /// New messages default to OUTPUT.
    /// </summary>
    public InputOutputMessage() {
        type = TypeString;
        io_type = IO_Type.OUTPUT;
    }
    
    /// <summary>
    /// io_type is not set before reading, so an unrecognised io_type string leaves it at the enum's
    /// zero value, INPUT.
    /// </summary>
    public InputOutputMessage(XmlTextReader xreader) {
        type = TypeString;
        ReadInputOutputXml(xreader);
    }

    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateInputOutputXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadInputOutputXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }

    /// <summary>
    /// Writes the stream tag as its enum name, then the bytes, in the order ReadInputOutputXml
    /// expects.
    /// </summary>
    private void CreateInputOutputXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);
        switch(io_type) {
            case IO_Type.INPUT: xwriter.WriteElementString("io_type", "INPUT"); break;
            case IO_Type.OUTPUT: xwriter.WriteElementString("io_type", "OUTPUT"); break;
            case IO_Type.ERROR: xwriter.WriteElementString("io_type", "ERROR"); break;
        }
        
        xwriter.WriteStartElement("data");
        // buffer must have been set through Buffer or SetBuffer, since its Length is read.
        xwriter.WriteBase64(buffer, 0, buffer.Length);
        xwriter.WriteEndElement();

        FinishXmlWriter(xwriter);
    }
    
    /// <summary>
    /// Maps the tag text back to the enum; text other than the three names leaves io_type
    /// unchanged.
    /// </summary>
    public void ReadInputOutputXml(XmlTextReader xreader) {
        string tmp = xreader.ReadElementString("io_type");
        switch(tmp) {
            case "INPUT": io_type = IO_Type.INPUT; break;
            case "OUTPUT": io_type = IO_Type.OUTPUT; break;
            case "ERROR": io_type = IO_Type.ERROR; break;
        }

        buffer = Convert.FromBase64String(xreader.ReadElementString("data"));
    }
    
    public enum IO_Type {INPUT, OUTPUT, ERROR};

    /// <summary>
    /// Copies a slice and stores it UTF-8 encoded. For example, "hello" with start 1 and length 3
    /// stores the bytes of "ell". An out-of-range slice makes Array.Copy throw.
    /// </summary>
    public void SetBuffer(char[] input, int start_index, int length) {
        char [] new_buffer = new char[length];
        Array.Copy(input, start_index, new_buffer,
                   0, length);
        Buffer = new_buffer;
    }

    /// <summary>
    /// Stores the byte slice as given, with no encoding step, so the bytes go out exactly as
    /// supplied.
    /// </summary>
    public void SetBuffer(byte[] input, int start_index, int length) {
        byte [] new_buffer = new byte[length];
        Array.Copy(input, start_index, new_buffer,
                   0, length);
        buffer = new_buffer;
    }
    
    /// <summary>
    /// Encodes the whole array through the Buffer setter.
    /// </summary>
    public void SetBuffer(char[] input) {
        Buffer = input;
    }
}

/// <summary>
/// Reports success or failure of a request, with a text message.
/// </summary>
public class ResultMessage:Message {
    public const string TypeString = "result";
    public bool success;
    public string message;

    /// <summary>
    /// New results default to success.
    /// </summary>
    public ResultMessage() {
        type = TypeString;
        success = true;
    }
    
    public ResultMessage(XmlTextReader xreader) {
        type = TypeString;
        ReadResultXml(xreader);
    }

    public override byte[] CreateXmlBuffer() {
        MemoryStream mstream = new MemoryStream();
        XmlTextWriter xwriter = new XmlTextWriter(mstream, System.Text.Encoding.UTF8);
        CreateResultXml(xwriter);
        xwriter.Close();
        return mstream.ToArray();
    }
    
    public void FromXmlBuffer(byte[] buffer) {
        MemoryStream mstream = new MemoryStream(buffer);
        XmlTextReader xreader = new XmlTextReader(mstream);
        xreader.XmlResolver = null;
        StartXmlReader(xreader);
        ReadResultXml(xreader);
        FinishXmlReader(xreader);
        xreader.Close();
    }

    private void CreateResultXml(XmlTextWriter xwriter) {
        StartXmlWriter(xwriter, TypeString);
        
        // XmlConvert writes "true" or "false"; XmlConvert.ToBoolean on the reading side also
        // accepts "1" and "0".
        xwriter.WriteElementString("success", XmlConvert.ToString(success));
        xwriter.WriteElementString("message", message);

        FinishXmlWriter(xwriter);
    }
    
    /// <summary>
    /// The message is read after success, matching the writer; a null message written as an empty
    /// element comes back as "".
    /// </summary>
    public void ReadResultXml(XmlTextReader xreader) {
            success = XmlConvert.ToBoolean(xreader.ReadElementString("success"));
            message = xreader.ReadElementString("message");
    }
}

}
