/*
 * Holds one host's description and a validity flag, and serializes it as a flat run of XML
 * elements with no wrapping element of its own. Read consumes the elements by name in exactly the
 * order Write emits them, so the two methods must change together. Numbers and the flag go through
 * XmlConvert, so their text does not depend on the machine's culture. The copy constructor
 * duplicates each field of another instance.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.Xml;

namespace PrilaBex
{
	public class HostInfo
	{
		/// <summary>
		/// Read maps any Arch text other than "Win32" to WIN64.
		/// </summary>
		public enum ARCH { WIN32, WIN64 }

		private string _host;
		private string _version;
		private string _os;
		private ARCH _arch;
		private string _arch_string;
		private string _cpu;
		private string _cpu_name;
		private long _memory;
		private long _free_disk;
		private int _num_cpus;
		private string _nic_speeds;
		private string _ipaddresses;
		/// <summary>
		/// False for a new instance or a copy made from null; callers set it otherwise.
		/// </summary>
		private bool _valid;

		public HostInfo()
		{
			_valid = false;
		}

		public HostInfo( HostInfo info )
		{
			// A null source leaves every field at its default and Valid false.
			_valid = false;
			if ( info != null )
			{
				_host = info.Host;
				_version = info.Version;
				_os = info.OS;
				_arch = info.Arch;
				_arch_string = info.ArchString;
				_cpu = info.CPU;
				_cpu_name = info.CPUName;
				_memory = info.Memory;
				_free_disk = info.FreeDisk;
				_num_cpus = info.NumCPUs;
				_nic_speeds = info.NicSpeeds;
				_ipaddresses = info.IPAddresses;
				_valid = info.Valid;
			}
		}

		public string Host
		{
			set { _host = value; }
			get { return _host; }
		}

		public string Version
		{
			set { _version = value; }
			get { return _version; }
		}

		public string OS
		{
			set { _os = value; }
			get { return _os; }
		}

		public ARCH Arch
		{
			set { _arch = value; }
			get { return _arch; }
		}

		public string ArchString
		{
			set { _arch_string = value; }
			get { return _arch_string; }
		}

		public string CPU
		{
			set { _cpu = value; }
			get { return _cpu; }
		}

		public string CPUName
		{
			set { _cpu_name = value; }
			get { return _cpu_name; }
		}

		public long Memory
		{
			set { _memory = value; }
			get { return _memory; }
		}

		public long FreeDisk
		{
			set { _free_disk = value; }
			get { return _free_disk; }
		}

		public int NumCPUs
		{
			set { _num_cpus = value; }
			get { return _num_cpus; }
		}

		public string NicSpeeds
		{
			set { _nic_speeds = value; }
			get { return _nic_speeds; }
		}

		public string IPAddresses
		{
			set { _ipaddresses = value; }
			get { return _ipaddresses; }
		}

		public bool Valid
		{
			set { _valid = value; }
			get { return _valid; }
		}

		/// <summary>
		/// XmlWriter writes a null string as an empty element, for example &lt;Host /&gt;, and Read
		/// returns that as "", so null does not round-trip.
		/// </summary>
		public void Write( XmlTextWriter xwriter )
		{
			xwriter.WriteElementString( "Host", this.Host );
			xwriter.WriteElementString( "Version", this.Version );
			xwriter.WriteElementString( "OS", this.OS );
			// WIN32 is written as "Win32" and WIN64 as "Win64", matching the exact comparison in
			// Read.
			xwriter.WriteElementString( "Arch", this.Arch == ARCH.WIN32 ? "Win32" : "Win64" );
			xwriter.WriteElementString( "ArchString", this.ArchString );
			xwriter.WriteElementString( "CPU", this.CPU );
			xwriter.WriteElementString( "CPUName", this.CPUName );
			// XmlConvert writes plain invariant digits, for example 8589934592, which
			// XmlConvert.ToInt64 parses on any machine.
			xwriter.WriteElementString( "Memory", XmlConvert.ToString( this.Memory ) );
			xwriter.WriteElementString( "FreeDisk", XmlConvert.ToString( this.FreeDisk ) );
			xwriter.WriteElementString( "NumCPUs", XmlConvert.ToString( this.NumCPUs ) );
			xwriter.WriteElementString( "NicSpeeds", this.NicSpeeds );
			xwriter.WriteElementString( "IPAddresses", this.IPAddresses );
			xwriter.WriteElementString( "Valid", XmlConvert.ToString( this.Valid ) );
		}

		/// <summary>
		/// The reader must be positioned on Host. A missing or reordered element throws
		/// XmlException, and non-numeric number text throws FormatException from XmlConvert.
		/// </summary>
		public void Read( XmlTextReader xreader )
		{
			this.Host = xreader.ReadElementString( "Host" );
			this.Version = xreader.ReadElementString( "Version" );
			this.OS = xreader.ReadElementString( "OS" );
			string arch = xreader.ReadElementString( "Arch" );
			// "Win32" gives WIN32, while "win32", "" or "Win64" give WIN64 because the comparison
			// is exact.
			this.Arch = arch == "Win32" ? ARCH.WIN32 : ARCH.WIN64;
			this.ArchString = xreader.ReadElementString( "ArchString" );
			this.CPU = xreader.ReadElementString( "CPU" );
			this.CPUName = xreader.ReadElementString( "CPUName" );
			this.Memory = XmlConvert.ToInt64( xreader.ReadElementString( "Memory" ) );
			this.FreeDisk = XmlConvert.ToInt64( xreader.ReadElementString( "FreeDisk" ) );
			this.NumCPUs = XmlConvert.ToInt32( xreader.ReadElementString( "NumCPUs" ) );
			this.NicSpeeds = xreader.ReadElementString( "NicSpeeds" );
			this.IPAddresses = xreader.ReadElementString( "IPAddresses" );
			// XmlConvert.ToBoolean accepts only "true", "false", "1" or "0", with surrounding
			// whitespace allowed.
			this.Valid = XmlConvert.ToBoolean( xreader.ReadElementString( "Valid" ) );
		}
	}
}
