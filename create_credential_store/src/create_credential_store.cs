/*
 * Builds a set of keys with SecurityKeys and writes a new CredentialStore from them, either to the
 * registry (the store is built from the keys alone) or to a CredentialStore.xml file (the store is
 * built from the keys plus a file name). Main picks a mode from its first argument: help text,
 * "-default", or a response-file path; with no arguments it runs an interactive dialog. In every
 * mode Password and Method are set and keys.CreateKeys() is called before any save helper runs.
 * The save helpers only receive the finished keys and report outcomes on the console.
 */
using System;
using System.IO;
using System.Collections;
using PrilaBex;

namespace create_credential_store
{
	internal class create_credential_store
	{
		#region SaveStoreToHardDrive
		/// <summary>
		/// Keeps asking until the path names an existing directory, or the user answers "yes" and
		/// the directory is created; any other answer to the create question asks for the path
		/// again. Returns nothing, so callers cannot tell success from failure.
		/// </summary>
		static void SaveStoreToHardDrive( SecurityKeys keys )
		{
			string path = "";
			while ( true )
			{
				Console.WriteLine();
				Console.WriteLine( "Enter the path to the folder where you want to save the store:" );
				path = Console.ReadLine().Trim();
				if ( Directory.Exists( path ) )
					break;
				// Directory.Exists returns false for an empty string, so empty input gets past the
				// check above and is caught here.
				if ( path == "" )
				{
					Console.WriteLine( "The path cannot be empty. (Enter . for the current directory)" );
					continue;
				}
				Console.WriteLine( "That directory does not exist, would you like to create it (yes,no)? [no]" );
				if ( Console.ReadLine().Trim().ToLower() == "yes" )
				{
					try
					{
						Directory.CreateDirectory( path );
					}
					catch ( Exception e )
					{
						Console.WriteLine( "Unable to create the directory:" );
						Console.WriteLine( e.Message );
						continue;
					}
					break;
				}
			}

			// Add '\' if '.' or 'c:\' because "CredentialStore.xml" is appended below
			if ( path.Length > 0 && !path.EndsWith( "\\" ) )
				path = path + "\\";

			// Example: "." becomes ".\CredentialStore.xml", while "c:\" already ends in a
			// backslash and gives "c:\CredentialStore.xml".
			string filename = path + "CredentialStore.xml";
			
			try
			{
				// Create a new credential store.
				CredentialStore newStore = new CredentialStore( keys, filename );
				// A constructed object is never null, so this message appears whenever the
				// constructor returns without throwing.
				if ( newStore != null )
				{
					Console.WriteLine();
					Console.WriteLine( "Credential store written to file: {0}", filename );
				}
			}
			catch(Exception e)
			{
				Console.WriteLine();
				Console.WriteLine( "Failed to write the Credential store to file {0}", filename );
				Console.WriteLine( "Error: {0}", e.Message );
			}
		}
		#endregion
		
		#region SaveStoreToRemovableMedia
		/// <summary>
		/// Uses the first character of each drive Name as its selection letter. Returns true only
		/// when the store file was written. Returns false on "cancel", after five unmatched
		/// entries, or when the write throws. drives must hold at least one entry, because
		/// drives[0] is the default.
		/// </summary>
		static bool SaveStoreToRemovableMedia( SecurityKeys keys, DriveInfo[] drives )
		{
			int pos;
			string drive_list = "";
			
			ArrayList possible_letters = new ArrayList();

			Console.WriteLine();
			for ( pos = 0; pos < drives.Length; ++pos )
			{
				// VolumeLabel is read only for drives that report IsReady; unready drives are
				// listed without a label.
				if ( drives[pos].IsReady )
					Console.WriteLine( "({0}) {1} {2}", drives[pos].Name[0], drives[pos].Name, drives[pos].VolumeLabel );
				else
					Console.WriteLine( "({0}) {1}", drives[pos].Name[0], drives[pos].Name );
				// Builds the prompt list, for example "E,F" for drives E:\ and F:\.
				if ( drive_list.Length > 0 )
					drive_list = drive_list + "," + drives[pos].Name[0];
				else
					drive_list = "" + drives[pos].Name[0];
				// Letters are stored lowercase so they can be compared with the lowercased user
				// input.
				possible_letters.Add( drives[pos].Name[0].ToString().ToLower() );
			}


			string drive_letter = null;
			// Five tries in total; a fifth unmatched entry (attempt 4) ends the method with false.
			for ( int attempt = 0; attempt < 5; ++attempt )
			{
				Console.WriteLine( "Enter the drive letter where the store will be created ({0}): [{1}]", drive_list, drives[0].Name[0] );
				Console.WriteLine( "Or enter \"cancel\" to return without saving the store." );
				drive_letter = Console.ReadLine();
				if ( drive_letter == null )
					drive_letter = "";
				else
					drive_letter = drive_letter.Trim().ToLower();
				// Empty input selects the first listed drive, for example "e".
				if ( drive_letter == "" )
					drive_letter = drives[0].Name[0].ToString().ToLower();
				if ( drive_letter == "cancel" )
				{
					return false;
				}
				// Only an exact single-letter match counts, so an entry such as "e:" is rejected.
				bool found_letter = false;
				foreach ( string letter in possible_letters )
				{
					if ( letter == drive_letter )
						found_letter = true;
				}
				if ( found_letter )
					break;
				if ( attempt == 4 )
					return false;
			}

			// Example: "e" gives "e:\CredentialStore.xml".
			string filename = drive_letter + @":\CredentialStore.xml";
			
			try
			{
				// Create a new credential store.
				CredentialStore newStore = new CredentialStore( keys, filename );
				if ( newStore != null )
				{
					Console.WriteLine();
					Console.WriteLine( "Credential store written to file: {0}", filename );
					return true;
				}
			}
			catch(Exception e)
			{
				Console.WriteLine();
				Console.WriteLine( "Failed to write the Credential store to file {0}", filename );
				Console.WriteLine( "Error: {0}", e.Message );
			}
			// Reached only when the constructor threw.
			return false;
		}
		#endregion
				
		#region SaveStoreToRegistry
		/// <summary>
		/// Constructing the store with keys and no file name targets the registry. Returns true
		/// when the constructor completes and false when it throws.
		/// </summary>
		static bool SaveStoreToRegistry( SecurityKeys keys )
		{
			try
			{
				// Create a new credential store.
				CredentialStore newStore = new CredentialStore( keys );
				if ( newStore != null )
				{
					Console.WriteLine();
					Console.WriteLine( "Credential store written to the Windows Registry." );
					return true;
				}
			}
			catch(Exception e)
			{
				Console.WriteLine();
				Console.WriteLine( "Failed to write the Credential store to the Windows Registry." );
				Console.WriteLine( "Error: {0}", e.Message );
			}
			return false;
		}
		#endregion

		#region CreateDefaultCredentialStore
		/// <summary>
		/// Default mode: no password, PROTECT_DATA, registry. The catch covers CreateKeys and key
		/// setup; the registry helper's return value is ignored.
		/// </summary>
		static void CreateDefaultCredentialStore()
		{
			try 
			{
				SecurityKeys keys = new SecurityKeys();
				keys.Password = null;
				keys.Method = SecurityKeys.EncryptionMethod.PROTECT_DATA;
				keys.CreateKeys();
				SaveStoreToRegistry( keys );
			}
			catch ( Exception e )
			{
				Console.WriteLine( "Unable to create a Credential Store with the default settings: Error, {0}", e.Message );
			}
		}
		#endregion
		
		#region CreateCredentialStoreFromResponseFile
		/// <summary>
		/// Expects three lines: the password, the method ("protect", "symmetric" or "none") and
		/// either a directory or "registry". ReadLine returns null past the end of the file, so a
		/// short file throws at TrimEnd and the outer catch reports it.
		/// </summary>
		static void CreateCredentialStoreFromResponseFile( string filename )
		{
			try 
			{
				string password;
				string method;
				bool use_registry;
				string path;

				using ( StreamReader fin = new StreamReader( filename ) )
				{
					password = fin.ReadLine().TrimEnd( '\r', '\n' );
					// Only the method is lowercased; the password keeps its case and any spaces.
					method = fin.ReadLine().TrimEnd( '\r', '\n' ).ToLower();
					if ( method != "protect" && method != "symmetric" && method != "none" )
					{
						Console.WriteLine( "ERROR: Invalid format line in the response file." );
						Console.WriteLine( "Valid values are protect, symmetric, or none." );
						Console.WriteLine( "Invalid line = {0}", method );
						return;
					}

					// "registry" is matched in any case. Any other value must already be an
					// existing directory, because this mode does not create it.
					use_registry = true;
					path = fin.ReadLine().TrimEnd( '\r', '\n' );
					if ( path.ToLower() == "registry" )
					{
						use_registry = true;
					}
					else
					{
						use_registry = false;
						if ( !Directory.Exists( path ) )
						{
							Console.WriteLine( "ERROR: Invalid path in the response file.  The following path does not exist:" );
							Console.WriteLine( path );
							return;
						}
					}
				} // end using StreamReader

				// Create a Credential Store
				SecurityKeys keys = new SecurityKeys();
				// An empty first line means no password, the same as the null used in default
				// mode.
				keys.Password = password != "" ? password : null;
				// Every value reaching this switch was already checked against the three cases, so
				// Method is always set.
				switch ( method )
				{
					case "protect": keys.Method = SecurityKeys.EncryptionMethod.PROTECT_DATA; break;
					case "symmetric": keys.Method = SecurityKeys.EncryptionMethod.SYMMETRIC_KEY; break;
					case "none": keys.Method = SecurityKeys.EncryptionMethod.NONE; break;
				}
				keys.CreateKeys();

				
				if ( use_registry == true )
				{
					SaveStoreToRegistry( keys );
				}
				else
				{
					// Add '\' because "CredentialStore.xml" is appended below
					if ( path.Length > 0 && !path.EndsWith( "\\" ) )
						path = path + "\\";
					
					// Create a new credential store.
					string store_filename = path + "CredentialStore.xml";
					
					// This inner try lets a write failure be reported with the store file name
					// instead of the response file name.
					try
					{
						// Create a new credential store.
						CredentialStore newStore = new CredentialStore( keys, store_filename );
						if ( newStore != null )
						{
							Console.WriteLine();
							Console.WriteLine( "Credential store written to file: {0}", store_filename );
						}
					}
					catch(Exception e)
					{
						Console.WriteLine();
						Console.WriteLine( "Failed to write the Credential store to file {0}", store_filename );
						Console.WriteLine( "Error: {0}", e.Message );
					}
				} // end if use_registry ... else...
			}
			// catch any exceptions from reading the file
			catch ( Exception e )
			{
				Console.WriteLine( "Unable to create a Credential Store from the file [{0}]: Error, {1}", filename, e.Message );
			}
		}
		#endregion
		
		#region main
		[STAThread]
		static void Main(string[] args)
		{
			if ( args.Length > 0 )
			{
				// Help flags are compared case-insensitively, but "-default" is compared exactly,
				// so "-Default" is treated as a response file name.
				if ( string.Compare( args[0], "--help", true ) == 0 || string.Compare( args[0], "-help", true ) == 0 || string.Compare( args[0], "/help", true ) == 0 || string.Compare( args[0], "/?", true ) == 0 || string.Compare( args[0], "-?", true ) == 0 )
				{
					Console.WriteLine( "Usage:" );
					Console.WriteLine( " create_credential_store.exe" );
					Console.WriteLine( "    Interactive mode." );
					Console.WriteLine( " create_credential_store.exe -default" );
					Console.WriteLine( "    Create a store with the default settings:" );
					Console.WriteLine( "    no password, protect, registry" );
					Console.WriteLine( " create_credential_store.exe filename" );
					Console.WriteLine( "    Create a store for the current user from a response file." );
					Console.WriteLine( "    File format:" );
					Console.WriteLine( "    [password]" );
					Console.WriteLine( "    'protect' or 'symmetric' or 'none'" );
					Console.WriteLine( "    [path] or 'registry'" );
					Console.WriteLine( "    Example:" );
					Console.WriteLine( "   >foobar");
					Console.WriteLine( "   >protect");
					Console.WriteLine( "   >C:\\me\\mydata");
				}
				else if ( args[0] == "-default" )
				{
					CreateDefaultCredentialStore();
				}
				else
				{
					CreateCredentialStoreFromResponseFile( args[0] );
				}
				return;
			}


			// Interactive mode starts here and runs only when no arguments were given.
			SecurityKeys keys = new SecurityKeys();

			Console.WriteLine();
			Console.WriteLine( "This program creates a Credential Store for the current user." );
			Console.WriteLine( "The credential store contains a public and private security key" );
			Console.WriteLine( "and zero or more secure user credentials." );
			Console.WriteLine( "PrilaBex uses this store to establish secure connections between machines" );
			Console.WriteLine( "and store sensitive information like user credentials." );
			Console.WriteLine();
			Console.Write( "Do you want to create a new store (yes, no)? [yes] " );
			string answer = Console.ReadLine().Trim().ToLower();
			// An empty answer counts as yes.
			if ( answer != "yes" && answer != "" )
			{
				Console.WriteLine( "Goodbye." );
				return;
			}
	
			Console.WriteLine();
			// The password and the method must both be set before CreateKeys generates the keys.
			keys.GetPassword( true );
			Console.WriteLine();
			keys.Method = SecurityKeys.EncryptionMethod.PROTECT_DATA;
			keys.GetEncryptionMethod( true );
			keys.CreateKeys();


			// Only drives of type Removable are offered for the removable-media option.
			ArrayList available_drives = new ArrayList();
			DriveInfo[] drives = DriveInfo.GetDrives();
			for ( int pos = 0; pos < drives.Length; ++pos )
			{
				if ( drives[pos].DriveType == DriveType.Removable )
					available_drives.Add( drives[pos] );
			}

			// At most five passes. Only a failed or cancelled removable-media save leads to
			// another pass, because every other branch breaks. If all five passes fail, Main ends
			// with no store written.
			for ( int attempt = 0; attempt <= 4; ++attempt )
			{
				string action = "";
				// Menu numbers shift with the drives found. With removable drives, 1 is removable,
				// 2 is registry and 3 is hard drive; without them, 1 is registry and 2 is hard
				// drive. Empty input becomes "1" and leaves the loop at once. "3" is accepted only
				// when removable drives exist.
				do
				{
					Console.WriteLine( "Available locations to create the store:" );
					if ( available_drives.Count > 0 )
					{
						Console.WriteLine("(1) Removable media");
						Console.WriteLine("(2) Windows Registry");
						Console.WriteLine("(3) Hard drive");
						Console.Write( "Where would you like to create the store (1,2,3): [1] " );
					}
					else
					{
						Console.WriteLine("(1) Windows Registry");
						Console.WriteLine("(2) Hard drive");
						Console.Write( "Where would you like to create the store (1,2): [1] " );
					}
					action = Console.ReadLine();
					if ( action == null )
						action = "";
					else
						action = action.Trim();
					if ( action == "" )
					{
						action = "1";
						break;
					}
				}
				while ( action != "1" && action != "2" && !(action == "3" && available_drives.Count > 0) );

				if ( available_drives.Count > 0 )
				{
					if ( action == "1" )
					{
						// Copies the ArrayList into the typed DriveInfo array that the helper
						// takes.
						DriveInfo[] drivelist = new DriveInfo[ available_drives.Count ];
						Array.Copy( available_drives.ToArray(), drivelist, drivelist.Length );
						if ( SaveStoreToRemovableMedia( keys, drivelist ) )
							break;
					}
					else if ( action == "2" )
					{
						// The registry result is ignored, so the loop ends even when the write
						// failed.
						SaveStoreToRegistry( keys );
						break;
					}
					else if ( action == "3" )
					{
						SaveStoreToHardDrive( keys );
						break;
					}
				}
				else
				{
					if ( action == "1" )
					{
						SaveStoreToRegistry( keys );
						break;
					}
					else if ( action == "2" )
					{
						SaveStoreToHardDrive( keys );
						break;
					}
				}
			}
		}
		#endregion
	}
}
