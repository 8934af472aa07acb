/*
 * Keeps a list of SecureCredential entries tied to one SecurityKeys object and persists them
 * either as values under a per-user registry key or as an XML file. The path of that file is
 * itself recorded under the same key's "location" value. The static helpers read that value to
 * decide where the store lives, and a missing value or the text "registry" both mean the registry.
 * The password-taking constructors and Open load from that place. The constructors that take keys
 * create an empty store and write it immediately. Every AddCredential or RemoveCredential rewrites
 * the whole backing store, and a file write also records its path as the location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography;
using System.IO;
using Microsoft.Win32;

namespace PrilaBex
{
	public class CredentialStore
	{
		/// <summary>
		/// Decrypts credentials on load, and its PrivateKey is persisted next to them.
		/// </summary>
		private SecurityKeys keys;
		/// <summary>
		/// Kept in insertion order, with index 0 serving as DefaultCredential. Replacing an account
		/// moves it to the end, so with accounts [a, b] re-adding a makes b the default.
		/// </summary>
		private ArrayList credentials;
		private bool use_registry;
		private string filename;

		public string FileName { get { return filename; } }
		public bool UseRegistry { get { return use_registry; } }
		public SecurityKeys Keys { get { return keys; } }
		public int Count { get { return credentials.Count; } }
		public SecureCredential DefaultCredential
		{
			get
			{
				if ( credentials.Count > 0 )
				{
					return (SecureCredential)credentials[0];
				}
				return null;
			}
		}

		public CredentialStore( SecurityKeys keys )
		{
			this.keys = keys;
			credentials = new ArrayList();
			use_registry = true;
			// WriteToRegistry first deletes every value under the key, so this replaces any
			// existing registry store.
			WriteToRegistry();
		}

		public CredentialStore( SecurityKeys keys, string filename )
		{
			this.keys = keys;
			this.filename = filename;
			credentials = new ArrayList();
			Write( filename );
		}

		public static string GetLocation()
		{
			// The key is opened read-only. A missing key or value returns null, which the callers
			// treat as the registry store.
			RegistryKey rkey = Registry.CurrentUser.OpenSubKey( "Software\\Pelritor\\CredentialStore", false );
			if ( rkey != null )
			{
				string location = (string)rkey.GetValue( "location", null );
				rkey.Close();
				return location;
			}
			return null;
		}

		public static bool SetLocation( string path )
		{
			RegistryKey rkey = null;
			try
			{
				rkey = Registry.CurrentUser.CreateSubKey( "Software\\Pelritor\\CredentialStore" );
				if ( rkey == null )
				{
					return false;
				}
				// This comparison ignores case, so "Registry" is stored as lowercase "registry",
				// the only spelling that the other methods compare against.
				if ( path.ToLower() == "registry" )
				{
					rkey.SetValue( "location", "registry" );
				}
				else
				{
					rkey.SetValue( "location", path );
				}
			}
			catch
			{
				// Any exception, such as a denied registry write, reports false, and the finally
				// block still closes the key.
				return false;
			}
			finally
			{
				if ( rkey != null )
				{
					rkey.Close();
				}
			}
			return true;
		}

		private CredentialStore()
		{
			use_registry = false;
			credentials = new ArrayList();
		}

		/// <summary>
		/// Unlike the overload with ignore_location, this never writes the location back.
		/// </summary>
		public CredentialStore( string password )
		{
			use_registry = false;
			credentials = new ArrayList();
			string location = GetLocation();
			if ( location == null || location == "registry" )
			{
				use_registry = true;
				ReadFromRegistry( password );
			}
			else
			{
				Read( location, password );
			}
		}

		public CredentialStore( string password, bool ignore_location )
		{
			use_registry = false;
			credentials = new ArrayList();
			string location = GetLocation();
			// Forcing the registry also saves "registry" as the location, so later opens stop
			// using any recorded file.
			if ( ignore_location || location == null || location == "registry" )
			{
				use_registry = true;
				ReadFromRegistry( password );
				SaveLocation();
			}
			else
			{
				Read( location, password );
			}
		}

		public static CredentialStore Open( string password )
		{
			CredentialStore store = new CredentialStore();
			// Every failure, including a wrong password, turns into a null result instead of an
			// exception.
			try
			{
				string location = CredentialStore.GetLocation();
				if ( location == null || location == "registry" )
				{
					store.ReadFromRegistry( password );
				}
				else
				{
					store.Read( location, password );
				}
				return store;
			}
			catch ( Exception )
			{
			}
			return null;
		}

		public CredentialStore( string filename, string password )
		{
			credentials = new ArrayList();
			use_registry = false;
			Read( filename, password );
			// This runs only after Read has parsed the file and set filename, so this file becomes
			// the location used by later opens.
			SaveLocation();
		}

		public static bool RequiresPassword()
		{
			string location = GetLocation();
			if ( location == null || location == "registry" )
			{
				return ReadNeedsPassword();
			}
			return ReadNeedsPassword( location );
		}

		public static bool Exists()
		{
			string location = GetLocation();
			// "registry" counts as existing without looking at what the key holds.
			if ( location == null )
			{
				return false;
			}
			if ( location == "registry" )
			{
				return true;
			}
			if ( System.IO.File.Exists( location ) )
			{
				return true;
			}
			return false;
		}

		public static bool IsRemovableMedia()
		{
			string location = GetLocation();
			if ( location == null )
			{
				return false;
			}
			if ( location == "registry" )
			{
				return false;
			}
			// A relative path such as "creds.xml" has an empty root and returns false.
			// "E:\\creds.xml" has root "E:\\" and is matched by its first letter against each
			// drive. A UNC root starts with '\\', which matches no drive letter.
			string root = System.IO.Path.GetPathRoot( location );
			if ( root == null || root.Length < 1 )
			{
				return false;
			}
			DriveInfo [] drives = DriveInfo.GetDrives();
			foreach ( DriveInfo drive in drives )
			{
				char drive_letter = drive.Name[0];
				if ( drive_letter.ToString().ToLower() == root[0].ToString().ToLower() )
				{
					return ( drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.CDRom );
				}
			}
			return false;
		}

		public static bool RegistryStoreRequiresPassword()
		{
			return ReadNeedsPassword();
		}

		public static bool LocationReady()
		{
			string location = GetLocation();
			/* Check if we use a drive letter */
			if ( location != null && location.Length > 2 && location[1] == ':' )
			{
				DriveInfo drive_info = new DriveInfo( location[0].ToString() );
				return drive_info.IsReady;
			}
			/* Assume it is ready if there is no drive letter */
			return true;
		}

		public static bool RequiresPassword( string filename )
		{
			return ReadNeedsPassword( filename );
		}

		public void AddCredential( SecureCredential credential )
		{
			if ( credentials == null )
			{
				credentials = new ArrayList();
			}
			SecureCredential old_credential = null;
			foreach ( SecureCredential o in credentials )
			{
				// Accounts match case-sensitively here, while GetCredential ignores case.
				if ( o.Account == credential.Account )
				{
					old_credential = o;
				}
			}
			if ( old_credential != null )
			{
				credentials.Remove( old_credential );
			}
			credentials.Add( credential );
			if ( UseRegistry )
			{
				WriteToRegistry();
			}
			else
			{
				Write( filename );
			}
		}

		public void RemoveCredential( string account )
		{
			SecureCredential remove_this = null;
			// Only the first match is removed, and the store is rewritten even when nothing
			// matched.
			foreach ( SecureCredential o in credentials )
			{
				if ( o.Account == account )
				{
					remove_this = o;
					break;
				}
			}
			if ( remove_this != null )
			{
				credentials.Remove( remove_this );
			}
			if ( UseRegistry )
			{
				WriteToRegistry();
			}
			else
			{
				Write( filename );
			}
		}

		public SecureCredential GetCredential( string account )
		{
			if ( credentials == null )
			{
				return null;
			}
			foreach ( SecureCredential credential in credentials )
			{
				// The third argument makes the comparison ignore case, and the first match in list
				// order is returned.
				if ( String.Compare( credential.Account, account, true ) == 0 )
				{
					return credential;
				}
			}
			return null;
		}

		private void SaveLocation()
		{
			// Failures are ignored and leave the previously recorded location in place.
			try
			{
				RegistryKey rkey = Registry.CurrentUser.CreateSubKey( "Software\\Pelritor\\CredentialStore" );
				if ( rkey != null )
				{
					if ( UseRegistry )
					{
						rkey.SetValue( "location", "registry" );
					}
					else
					{
						rkey.SetValue( "location", FileName );
					}
					rkey.Close();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Expects &lt;CredentialStore&gt; holding &lt;SecurityKeys&gt; followed by zero or more
		/// &lt;SecureCredential&gt; elements; any other element throws. A null result from
		/// SecurityKeys.Create is reported as a bad password.
		/// </summary>
		private void Read( string filename, string password )
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;
			using ( StreamReader sreader = new StreamReader( filename ) )
			{
				using ( XmlReader xreader = XmlReader.Create( sreader, settings ) )
				{
					xreader.ReadStartElement( "CredentialStore" );
					string private_key = xreader.ReadElementString( "SecurityKeys" );
					keys = SecurityKeys.Create( private_key, password );
					if ( keys == null )
					{
						throw new Exception("Unable to create the security keys with the given private key and password.");
					}
					while ( xreader.IsStartElement() )
					{
						if ( xreader.Name == "SecureCredential" )
						{
							string secure_string = xreader.ReadElementString( "SecureCredential" );
							SecureCredential credential = new SecureCredential( keys, secure_string );
							credentials.Add( credential );
						}
						else
						{
							throw new Exception( String.Format( "Unexpected element: {0}", xreader.Name ) );
						}
					}
					xreader.ReadEndElement();
					xreader.Close();
					// Set only after the whole file has parsed, so a failed read leaves filename
					// unchanged.
					this.filename = filename;
				}
				sreader.Close();
			}
		}

		private static bool ReadNeedsPassword( string filename )
		{
			// Starts as true, so a missing or unreadable file is reported as needing a password.
			bool needs_password = true;
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreComments = true;
				settings.IgnoreWhitespace = true;
				using ( StreamReader sreader = new StreamReader( filename ) )
				{
					using ( XmlReader xreader = XmlReader.Create( sreader, settings ) )
					{
						xreader.ReadStartElement( "CredentialStore" );
						string private_key = xreader.ReadElementString( "SecurityKeys" );
						needs_password = SecurityKeys.RequiresPassword( private_key );
						xreader.Close();
					}
					sreader.Close();
				}
			}
			catch {}
			return needs_password;
		}

		private static bool ReadNeedsPassword()
		{
			bool needs_password = true;
			try
			{
				RegistryKey rkey = Registry.CurrentUser.OpenSubKey( "Software\\Pelritor\\CredentialStore" );
				if ( rkey != null )
				{
					string private_key = (string)rkey.GetValue( "SecurityKeys", "" );
					needs_password = SecurityKeys.RequiresPassword( private_key );
					rkey.Close();
				}
			}
			catch {}
			return needs_password;
		}

		private void ReadFromRegistry( string password )
		{
			// A wrong password throws, as Read does; other failures inside are swallowed.
			bool bad_password = false;
			use_registry = true;
			try
			{
				// Reset before the key is opened, so a missing key leaves an empty list and keys
				// unchanged.
				credentials = new ArrayList();
				RegistryKey rkey = Registry.CurrentUser.OpenSubKey( "Software\\Pelritor\\CredentialStore" );
				if ( rkey != null )
				{
					string private_key = (string)rkey.GetValue( "SecurityKeys", "" );
					keys = SecurityKeys.Create( private_key, password );
					if ( keys == null )
					{
						// Throwing here would be swallowed by the catch below, so the flag defers
						// the throw to finally.
						bad_password = true;
						rkey.Close();
						return;
					}
					string [] value_names = rkey.GetValueNames();
					if ( value_names != null )
					{
						foreach ( string value_name in value_names )
						{
							// Every other value name is treated as an encrypted credential, and
							// values for which FromSecureXml returns null are skipped.
							if ( value_name != "location" && value_name != "SecurityKeys" )
							{
								SecureCredential credential = SecureCredential.FromSecureXml( keys, (string)rkey.GetValue( value_name ) );
								if ( credential != null )
								{
									credentials.Add( credential );
								}
							}
						}
					}
					rkey.Close();
				}
			}
			catch {}
			finally
			{
				if ( bad_password )
				{
					throw new Exception("Unable to create the security keys with the given private key and password.");
				}
			}
		}

		private void Write( string filename )
		{
			this.filename = filename;
			// XmlWriter.Create overwrites an existing file at this path.
			using ( XmlWriter xwriter = XmlWriter.Create( filename ) )
			{
				xwriter.WriteStartDocument();
				xwriter.WriteStartElement( "CredentialStore" );
				xwriter.WriteElementString( "SecurityKeys", keys.PrivateKey );
				if ( credentials != null )
				{
					foreach ( SecureCredential credential in credentials )
					{
						string secure_xml = credential.SecureXml;
						// Credentials whose SecureXml is null are left out of the file, so they
						// are gone after the next load.
						if ( secure_xml != null )
						{
							xwriter.WriteElementString( "SecureCredential", secure_xml );
						}
					}
				}
				xwriter.WriteEndElement();
				xwriter.WriteEndDocument();
				xwriter.Close();
				SaveLocation();
			}
		}

		private void WriteToRegistry()
		{
			try
			{
				RegistryKey rkey = Registry.CurrentUser.CreateSubKey( "Software\\Pelritor\\CredentialStore" );
				if ( rkey != null )
				{
					// Taken before anything is deleted: without keys the store is left as it is.
					string private_key = keys.PrivateKey;
					string [] value_names = rkey.GetValueNames();
					foreach ( string value_name in value_names )
					{
						// Every old value is deleted, so accounts removed from the list disappear
						// from the registry too.
						rkey.DeleteValue( value_name );
					}
					rkey.SetValue( "location", "registry" );
					rkey.SetValue( "SecurityKeys", private_key );
					if ( credentials != null )
					{
						foreach ( SecureCredential credential in credentials )
						{
							if ( credential.Account != null )
							{
								string key = credential.Account.Replace( '\\', '*' );
								string value = credential.SecureXml;
								if ( key != null && value != null )
								{
									rkey.SetValue( key, value );
								}
							}
						}
					}
					rkey.Close();
				}
			}
			catch {}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			// Uses the ArrayList's own enumerator, so adding or removing credentials during a
			// foreach throws.
			return credentials.GetEnumerator();
		}
	}
}
