/*
 * Keeps public keys in the local machine registry, one string value per key named by its hash,
 * next to a single auto_accept_public_keys setting that the listing and clearing methods skip.
 * Each store method opens the subkey on every call and turns failures into a null, false or
 * default-true result instead of throwing. DriveMapping converts a path on a mapped drive to its
 * UNC form through the Win32 network API. It also maps and unmaps drive letters through
 * PelritorLP, keeping a list of the mappings it made so they can be undone later. The remaining
 * classes are property bags that group sessions, streams, threads, a process and shared output
 * state.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Management;         // must add reference
using System.Threading;
using System.Net.Sockets;
using System.ComponentModel;
using PelritorLP;

namespace PrilaBex
{
  public class PublicKeyStore
  {
    /// <summary>
    /// Subkey under HKEY_LOCAL_MACHINE that every method here reads or writes, so changing it moves
    /// the whole store.
    /// </summary>
    const string PublicKeyStoreRegistryKey =
           "Software\\Pelritor\\PublicKeyStore";
    /// <summary>
    /// Defaults to true. A missing subkey, a missing value, or any failure while reading, such as a
    /// value that is not a string, all return true.
    /// </summary>
    public static bool AutoAcceptPublicKeys()
    {
	    RegistryKey sub_key;
      try {
        sub_key = Registry.LocalMachine.OpenSubKey(
                   PublicKeyStoreRegistryKey,false);
        if (sub_key != null)
        {
		  		bool accept;
          accept = true;
          // The default handed to GetValue is "True", so an absent value counts as accepted. The
          // comparison is case-sensitive, so a stored "False", or even "true", gives false.
          accept = ((String)sub_key.GetValue("auto_accept_public_keys",
            accept.ToString())) == true.ToString();
          sub_key.Close();
          return accept;
        }
      }
      catch (Exception)
      {
      }
      return true;
		}

    /// <summary>
    /// Creates the subkey if needed. RegistryKey stores the bool through its string form, "True" or
    /// "False", which is exactly what AutoAcceptPublicKeys compares against. Returns false if
    /// creating or writing throws.
    /// </summary>
    public static bool SetAutoAcceptPublicKeys(bool setting)
    {
      try
      {
        RegistryKey sub_key =
      Registry.LocalMachine.CreateSubKey(PublicKeyStoreRegistryKey);
        if (sub_key != null)
        {
          sub_key.SetValue("auto_accept_public_keys",setting);
          sub_key.Close();
          return true;
        }
      }
      catch (Exception)
      {
      }
      return false;
    }

    /// <summary>
    /// Builds a SecurityKeys from the string stored under key_hash. Returns null when the subkey or
    /// the value is missing, when the value is not a string, or when the SecurityKeys constructor
    /// throws.
    /// </summary>
    public static SecurityKeys GetPublicKey(String key_hash)
    {
      try
      {
        RegistryKey sub_key =
               Registry.LocalMachine.OpenSubKey(
				       PublicKeyStoreRegistryKey,false);
        if (sub_key != null)
        {
          Object public_key = sub_key.GetValue(key_hash,null);
          if (public_key != null)
          {
            try
            {
              SecurityKeys security_keys = new SecurityKeys((String)
                 public_key);
              sub_key.Close();
              return security_keys;
            }
            catch
            {
            }
          }
          // Reached when the value is missing or construction failed; the success path closes the
          // key itself before returning.
          sub_key.Close();
        }
      }
      catch (Exception)
      {
      }
      return null;
    }

    /// <summary>
    /// Returns every value name except the auto-accept setting, that is, the hashes of all stored
    /// keys. Returns null when the subkey is missing, holds no values, or reading fails.
    /// </summary>
    public static String[] GetPublicKeyHashes()
    {
      try
      {
        RegistryKey sub_key =
                Registry.LocalMachine.OpenSubKey(
				       PublicKeyStoreRegistryKey,false);
        if (sub_key != null)
        {
          String[] value_names =
              sub_key.GetValueNames();
          sub_key.Close();
          if (value_names != null && value_names.Length > 0)
          {
            bool found_accept = false;
            foreach (String next_value_name in value_names)
            {
              if (next_value_name == "auto_accept_public_keys")
              {
                found_accept = true;
              }
            }
            // Registry value names are unique, so the setting occurs at most once and the copy is
            // exactly one shorter. Example: {"a1", "auto_accept_public_keys", "b2"} becomes {"a1",
            // "b2"}, while a subkey holding only the setting yields an empty array, not null.
            if (found_accept)
            {
              String[] new_value_names = new String[
                 value_names.Length - 1];
              int i = 0;
              foreach (String next_value_name in value_names)
              {
                if (next_value_name != "auto_accept_public_keys")
                {
                  new_value_names[i++] = next_value_name;
                }
              }
              value_names = new_value_names;
            }
            return value_names;
          }
        }
      }
      catch (Exception)
      {
      }
      return null;
    }

    /// <summary>
    /// Deletes the value named by the key's hash. A missing value or a missing subkey still returns
    /// true. False comes only from an exception, including one raised by a null key.
    /// </summary>
    public static bool RemovePublicKey(SecurityKeys key)
    {
      try
      {
        RegistryKey sub_key =
              Registry.LocalMachine.OpenSubKey(
				       PublicKeyStoreRegistryKey,true);
        if (sub_key != null)
        {
          sub_key.DeleteValue(key.Hash,false);
          sub_key.Close();
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Same as the overload above, but takes the hash directly.
    /// </summary>
    public static bool RemovePublicKey(String key_hash)
    {
      try
      {
        RegistryKey sub_key =
               Registry.LocalMachine.OpenSubKey(
				    PublicKeyStoreRegistryKey,true);
        if (sub_key != null)
        {
          sub_key.DeleteValue(key_hash,false);
          sub_key.Close();
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Deletes every stored key but keeps the auto-accept setting, so the acceptance policy
    /// survives a clear. Returns true when the subkey does not exist.
    /// </summary>
    public static bool ClearAllKeys()
    {
      try
      {
        RegistryKey sub_key =
              Registry.LocalMachine.OpenSubKey(
				        PublicKeyStoreRegistryKey,true);
        if (sub_key != null)
        {
          String[] value_names = sub_key.GetValueNames();
          if (value_names != null && value_names.Length > 0)
          {
            foreach (String next_value_name in value_names)
            {
              if (next_value_name != "auto_accept_public_keys")
              {
                sub_key.DeleteValue(next_value_name);
              }
            }
          }
          sub_key.Close();
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Stores the public key under its hash, creating the subkey if needed. Saving a key whose hash
    /// is already present replaces the earlier entry.
    /// </summary>
    public static bool SavePublicKey(SecurityKeys key)
    {
      try
      {
        RegistryKey sub_key =
        Registry.LocalMachine.CreateSubKey(PublicKeyStoreRegistryKey);
        if (sub_key != null)
        {
          sub_key.SetValue(key.Hash,key.PublicKey);
          sub_key.Close();
          return true;
        }
      }
      catch (Exception)
      {
      }
      return false;
    }
  }
  /// <summary>
  /// Instances track the drive letters they mapped so those mappings can be undone together;
  /// ExeToUNC is static and does not use that list.
  /// </summary>
  public class DriveMapping
  {
    #region //Win32 API imports
    protected const int NO_ERROR = 0;
    protected const int ERROR_MORE_DATA = 234;
    protected const int ERROR_NOT_CONNECTED = 2250;
    protected const int UNIVERSAL_NAME_INFO_LEVEL = 1;
    protected const int REMOTE_NAME_INFO_LEVEL = 2;
    protected const int RESOURCETYPE_DISK = 1;
    protected const int CONNECT_INTERACTIVE = 0x00000008;
    protected const int CONNECT_PROMPT = 0x00000010;
    protected const int CONNECT_UPDATE_PROFILE = 0x00000001;
    protected const int CONNECT_REDIRECT = 0x00000080;
    protected const int CONNECT_COMMANDLINE = 0x00000800;
    protected const int CONNECT_CMD_SAVECRED = 0x00001000;

    /// <summary>
    /// Sequential layout must match the Win32 NETRESOURCE field order exactly, so fields cannot be
    /// reordered.
    /// </summary>
    [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct NETRESOURCE
    {
      public int iScope;
      public int iType;
      public int iDisplayType;
      public int iUsage;
      [MarshalAs (UnmanagedType.LPTStr)] public string sLocalName;
      [MarshalAs (UnmanagedType.LPTStr)] public string sRemoteName;
      [MarshalAs (UnmanagedType.LPTStr)] public string sComment;
      [MarshalAs (UnmanagedType.LPTStr)] public string sProvider;
    }

    /// <summary>
    /// Three string pointers. The API writes the strings themselves into the same buffer after
    /// these pointers, so the buffer must be larger than this struct.
    /// </summary>
    [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct REMOTE_NAME_INFO
    {
      [MarshalAs (UnmanagedType.LPTStr)] public string lpUniversalName;
      [MarshalAs (UnmanagedType.LPTStr)] public string lpConnectionName;
      [MarshalAs (UnmanagedType.LPTStr)] public string lpRemainingPath;
    }

    /// <summary>
    /// Two overloads: this one fills the struct by ref, while the IntPtr one below writes into a
    /// caller-allocated buffer that can hold the trailing strings.
    /// </summary>
    [DllImport ("mpr.dll")]
    private static extern int WNetGetUniversalName (string lpLocalPath,
                        int dwInfoLevel,
                        ref REMOTE_NAME_INFO lpBuffer,
                        ref int lpBufferSize);

    [DllImport ("mpr", CharSet = CharSet.Auto)]

    protected static extern int WNetGetUniversalName (
                          string lpLocalPath,
                          int dwInfoLevel,
                          IntPtr lpBuffer,
                          ref int lpBufferSize);

    [DllImport ("mpr.dll")]
    private static extern int WNetAddConnection2 (ref NETRESOURCE
              pstNetRes, String psPassword, String psUsername, int piFlags);

    [DllImport ("mpr", CharSet = CharSet.Auto)]

    protected static extern int WNetAddConnection2 (
                                       IntPtr pstNetRes,
                                       String psPassword,
                                       String psUsername,
                                       int piFlags);

    [DllImport ("mpr.dll")]
    private static extern int WNetCancelConnection2 (string psName,
                                                    int piFlags,
                                                    int pfForce);
    #endregion //Win32 API imports

    /// <summary>
    /// Returns the UNC form of a path on a redirected network drive, or the input unchanged when
    /// the lookup fails, for instance for a path on a local drive.
    /// </summary>
    public static String ExeToUNC(String exe)
      {
      REMOTE_NAME_INFO remote_name_info = new REMOTE_NAME_INFO ();
      // The first call offers only the struct's own size, which leaves no room for the strings. It
      // is expected to fail with ERROR_MORE_DATA after setting buflen to the size needed.
      int buflen = Marshal.SizeOf (remote_name_info);
      int result = WNetGetUniversalName (exe,
                            REMOTE_NAME_INFO_LEVEL,
                            ref remote_name_info,
                            ref buflen);
      if (ERROR_MORE_DATA == result)
        {
        // The second call writes into an unmanaged buffer of the reported size. PtrToStructure
        // copies the strings out into managed strings before the finally frees the buffer, so they
        // remain valid afterwards.
        IntPtr buffer = Marshal.AllocHGlobal (buflen);
        try
          {
          result = WNetGetUniversalName (exe, REMOTE_NAME_INFO_LEVEL,
            buffer, ref buflen);
          if (result == NO_ERROR)
            {
            remote_name_info = (REMOTE_NAME_INFO)
            Marshal.PtrToStructure (buffer, typeof (REMOTE_NAME_INFO));
            }
          }
        finally
          {
          Marshal.FreeHGlobal (buffer);
          }
        }
      // result is NO_ERROR only if one of the two calls succeeded.
      if (result == NO_ERROR)
        {
        return remote_name_info.lpUniversalName;
        }
      return exe;
      }

    /// <summary>
    /// One record per successful MapDrive call.
    /// </summary>
    private class SavedMapping
    {
      public char drive_letter;
      public String mapping;
    }

    ArrayList mappings;

    public DriveMapping()
      {
      mappings = new ArrayList ();
      }

    /// <summary>
    /// Returns false for every letter, so MapDrive always goes on to the mapping call.
    /// </summary>
    private bool AlreadyMapped(char drive_letter)
      {
      return false;
      }

    /// <summary>
    /// Upper-cases the letter so UnMapDrive matches it regardless of case. Only a zero result is
    /// recorded; any other code is thrown as a Win32Exception carrying that code, and the list
    /// stays unchanged. If mapping the same letter succeeds twice, it is recorded twice.
    /// </summary>
    public void MapDrive(char drive_letter, String mapping,
            String username, String password)
      {
      drive_letter = Char.ToUpper (drive_letter);
      if (AlreadyMapped(drive_letter))
        {
        return;
        }
      int result = PelritorLP.DriveMapping.MapDrive(drive_letter, mapping,
        username, password);
      if (result == NO_ERROR)
        {
        SavedMapping saved_mapping = new SavedMapping ();
        saved_mapping.drive_letter = drive_letter;
        saved_mapping.mapping = mapping;
        mappings.Add (saved_mapping);
        }
      else
        {
        throw new Win32Exception (result);
        }
      }

    /// <summary>
    /// Maps with null username and password.
    /// </summary>
    public void MapDrive(char drive_letter, String mapping) {
      MapDrive(drive_letter, mapping, null, null);
      }

    /// <summary>
    /// Only letters recorded by this instance are unmapped, and an unrecorded letter does nothing.
    /// If unmapping fails, the record is kept and a Win32Exception is thrown.
    /// </summary>
    public void UnMapDrive (char drive_letter)
      {
      int result;
      drive_letter = Char.ToUpper (drive_letter);
      foreach (SavedMapping mapping in mappings)
        {
        if (mapping.drive_letter == drive_letter)
          {
          result = PelritorLP.DriveMapping.UnMapDrive(drive_letter);
	  if (result == NO_ERROR)
	    {
            mappings.Remove (mapping);
	    }
	  else
	    {
            throw new Win32Exception (result);
	    }
          // Leaving the loop here is required because the Remove above would make the next
          // enumerator step throw. It also means only the first record for the letter is handled.
          break;
          }
        }
      }

    public void UnmapDrives ()
      {
      // UnMapDrive removes each mapping from the list, so a copy is walked.
      foreach (SavedMapping mapping in mappings.ToArray ())
        {
        // An exception from UnMapDrive ends the loop, leaving the later mappings in place and
        // still recorded.
        UnMapDrive (mapping.drive_letter);
        }
      }

  }
  /// <summary>
  /// Groups server-side state: two ServerSessions, a ClientSession, a TcpListener, a Thread, a
  /// connected flag, an exit message and a ready event. The constructor leaves the sessions,
  /// listener, thread and message null and connected false.
  /// </summary>
  internal class PMIServerArg
  {
    private String _exit_message;
    private ServerSession _session;
    private ServerSession _pmi_session;
    private ClientSession _active_session;
    private TcpListener _listener;
    private Thread _pmi_thread;
    private bool _connected;
    /// <summary>
    /// Created unsignaled in the constructor and exposed read-only, so the same event instance
    /// lasts for the object's whole life.
    /// </summary>
    private ManualResetEvent _ready_event;

    public PMIServerArg ()
    {
      _pmi_session = null;
      _active_session = null;
      _connected = false;
      _ready_event = new ManualResetEvent (false);
      _exit_message = null;
    }

    public String exit_message
    {
      get
      {
        return _exit_message;
      }
      set
      {
        _exit_message = value;
      }
    }
    public ServerSession session
    {
      get
      {
        return _session;
      }
      set
      {
        _session = value;
      }
    }
    public ServerSession pmi_session
    {
      get
      {
        return _pmi_session;
      }
      set
      {
        _pmi_session = value;
      }
    }
    public ClientSession active_session
    {
      get
      {
        return _active_session;
      }
      set
      {
        _active_session = value;
      }
    }
    public TcpListener listener
    {
      get
      {
        return _listener;
      }
      set
      {
        _listener = value;
      }
    }
    public Thread pmi_thread
    {
      get
      {
        return _pmi_thread;
      }
      set
      {
        _pmi_thread = value;
      }
    }
    public bool connected
    {
      get
      {
        return _connected;
      }
      set
      {
        _connected = value;
      }
    }
    public ManualResetEvent ready_event
    {
      get
      {
	return _ready_event;
      }
    }
  }

  /// <summary>
  /// Carries a ServerSession, a StreamReader, an IO type tag, and the shared PMIServerArg and
  /// OutputStruct as one object.
  /// </summary>
  internal class output_thread_arg
  {
    private ServerSession _session;
    private StreamReader _stream;
    private InputOutputMessage.IO_Type _io_type;
    private PMIServerArg _pmi_arg;

    private OutputStruct _output_struct;

    public OutputStruct output_struct
    {
      get
      {
        return _output_struct;
      }
      set
      {
        _output_struct = value;
      }
    }

    public ServerSession session
    {
      get
      {
        return _session;
      }
      set
      {
        _session = value;
      }
    }
    public StreamReader stream
    {
      get
      {
        return _stream;
      }
      set
      {
        _stream = value;
      }
    }
    public InputOutputMessage.IO_Type io_type
    {
      get
      {
        return _io_type;
      }
      set
      {
        _io_type = value;
      }
    }
    public PMIServerArg pmi_arg
    {
      get
      {
        return _pmi_arg;
      }
      set
      {
        _pmi_arg = value;
      }
    }
  }

  /// <summary>
  /// Carries a ServerSession, a Process, two Thread references and the shared PMIServerArg as one
  /// object.
  /// </summary>
  internal class process_waiter_arg
  {
    private ServerSession _session;
    private Thread _output_thread;
    private Thread _error_thread;
    private Process _process;
    private PMIServerArg _pmi_arg;

    public ServerSession session
    {
      get
      {
        return _session;
      }
      set
      {
        _session = value;
      }
    }
    public Thread output_thread
    {
      get
      {
        return _output_thread;
      }
      set
      {
        _output_thread = value;
      }
    }
    public Thread error_thread
    {
      get
      {
        return _error_thread;
      }
      set
      {
        _error_thread = value;
      }
    }
    public Process process
    {
      get
      {
        return _process;
      }
      set
      {
        _process = value;
      }
    }
    public PMIServerArg pmi_arg
    {
      get
      {
        return _pmi_arg;
      }
      set
      {
        _pmi_arg = value;
      }
    }
  }
}
