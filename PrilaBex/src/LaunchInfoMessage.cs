/*
 * Carries six strings as a "launch_info" message and converts them to and from XML.
 * CreateLaunchInfoXml writes them as consecutive elements between the base class's writer start
 * and finish calls. ReadLaunchInfoXml reads the same elements back in the same order. The two path
 * fields use shorter element names, good_exe and bad_exe, so a change to the names or the order
 * must be made in both methods.
 */
using System.IO;
using System.Text;
using System.Xml;


namespace PrilaBex
{
public class LaunchInfoMessage : Message
{
	public const string TypeString = "launch_info";

	private string _good_exe_path;
	private string _bad_exe_path;
	private string _good_wdir;
	private string _bad_wdir;
	private string _missing_dlls;
	private string _missing_delayed_dlls;

	public LaunchInfoMessage ()
	{
		type = LaunchInfoMessage.TypeString;
	}

	public LaunchInfoMessage (XmlTextReader xreader)
	{
		type = LaunchInfoMessage.TypeString;
		// The reader must be positioned on the good_exe element.
		ReadLaunchInfoXml( xreader );
	}

	public string good_exe_path
	{
		get { return _good_exe_path; }
		set { _good_exe_path = value; }
	}

	public string bad_exe_path
	{
		get { return _bad_exe_path; }
		set { _bad_exe_path = value; }
	}

	public string good_wdir
	{
		get { return _good_wdir; }
		set { _good_wdir = value; }
	}

	public string bad_wdir
	{
		get { return _bad_wdir; }
		set { _bad_wdir = value; }
	}

	public string missing_dlls
	{
		get { return _missing_dlls; }
		set { _missing_dlls = value; }
	}

	public string missing_delayed_dlls
	{
		get { return _missing_delayed_dlls; }
		set { _missing_delayed_dlls = value; }
	}

	// Message Methods

	public override byte [] CreateXmlBuffer ()
	{
		MemoryStream stream = new MemoryStream();
		XmlTextWriter xwriter = new XmlTextWriter( stream, Encoding.UTF8 );

		CreateLaunchInfoXml( xwriter );

		xwriter.Close();
		return ( stream.ToArray() );
	}

	public void FromXmlBuffer( byte [] buffer )
	{
		MemoryStream stream = new MemoryStream( buffer );
		XmlTextReader xreader = new XmlTextReader( stream );
		// With a null resolver no external DTDs or entities are fetched during parsing.
		xreader.XmlResolver = null;

		StartXmlReader( xreader );

		ReadLaunchInfoXml( xreader );

		FinishXmlReader( xreader );
		xreader.Close();
	}

	private void CreateLaunchInfoXml( XmlTextWriter xwriter )
	{
		StartXmlWriter( xwriter, LaunchInfoMessage.TypeString);

		// A null field is written as an empty element, so it is read back as "" rather than null.
		xwriter.WriteElementString( "good_exe", _good_exe_path );
		xwriter.WriteElementString( "bad_exe", _bad_exe_path );
		xwriter.WriteElementString( "good_wdir", _good_wdir );
		xwriter.WriteElementString( "bad_wdir", _bad_wdir );
		xwriter.WriteElementString( "missing_dlls", _missing_dlls );
		xwriter.WriteElementString( "missing_delayed_dlls", _missing_delayed_dlls );

		FinishXmlWriter( xwriter );
	}

	public void ReadLaunchInfoXml( XmlTextReader xreader )
	{
		// Each call requires the named element next, so a missing or reordered element throws
		// XmlException and leaves the fields assigned so far in place.
		_good_exe_path = xreader.ReadElementString( "good_exe" );
		_bad_exe_path = xreader.ReadElementString( "bad_exe" );
		_good_wdir = xreader.ReadElementString( "good_wdir" );
		_bad_wdir = xreader.ReadElementString( "bad_wdir" );
		_missing_dlls = xreader.ReadElementString( "missing_dlls" );
		_missing_delayed_dlls = xreader.ReadElementString( "missing_delayed_dlls" );
	}
}
}
