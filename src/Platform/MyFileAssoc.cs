namespace Platform {
  using System.Diagnostics;
  using System.Runtime.InteropServices;
  using System.Security.Principal;
  using Microsoft.Win32;

  /// <summary>
  /// Writes file associations only under HKEY_CURRENT_USER; in readOnlyMode the helpers only report
  /// whether a change would be made.
  /// </summary>
  static class MyFileAssoc {
    // HKCU\Software\Classes\<extension> -> ProgID-name.  PROBLEM: if <extension> is a parent of a more specific ProgID, it takes precedence.
    // HKCU\Software\Classes\<ProgID-name>\shell\open\command -> path-to-app "%1" that will run when opening a file of this type.
    // HKCU\Software\Classes\<ProgID-name>\DefaultIcon -> path,index.
    // HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\<extension>\OpenWithProgids -> ProgID-name.  SOLVES WITH A HANDLER FOR EVERY EXTENSION.
    // HKCR is a merge of HKLM\Software\Classes and HKCU\Software\Classes > elementwise, not table-wise.  If no administrator rights, must use CU branch.

    public static bool requireAdmin;
    /// <summary>
    /// When set, the helpers return true where a write or delete would have changed something, and
    /// write nothing.
    /// </summary>
    public static bool readOnlyMode;
    private static bool classIsInitialized;
    private static bool userIsAdmin;
    private static string appPath;

    /// <summary>
    /// Explorer caches associations, so issueNotification must be called after changes for them to
    /// show.
    /// </summary>
    [DllImport ( "Shell32.dll" )]
    private static extern int SHChangeNotify ( int eventId, int flags, nint item1, nint item2 );
    private const int SHCNE_ASSOCCHANGED = 0x8000000;                 // Value of 0 to update everything vs a specific folder.
    private const int SHCNF_IDLIST = 0;
    // Mono's registry (off Windows) takes no values of kind None; there is no shell32 to notify either.
    private static readonly bool onWindows = System.Environment.OSVersion.Platform==System.PlatformID.Win32NT;

    public static void classInit () {
      if ( classIsInitialized ) { return; }
      classIsInitialized = true;
      appPath = System.Reflection.Assembly.GetEntryAssembly ().Location;
      using ( WindowsIdentity identity = WindowsIdentity.GetCurrent () ) {
        userIsAdmin = new WindowsPrincipal ( identity ).IsInRole ( WindowsBuiltInRole.Administrator );
      }
    }

    /// <summary>
    /// Returns true when the stored value differs from the given one, i.e. a write happened or
    /// would happen.
    /// </summary>
    private static bool setKeyValue ( string keyPath, string name, string value ) {               // name=null targets the unnamed default value.
      if ( readOnlyMode ) {
        using ( RegistryKey key = Registry.CurrentUser.OpenSubKey ( keyPath ) ) {       // Errors return null.
          if ( ( key==null ? null : key.GetValue ( name ) as string )!=value ) { return true; }
        }
        return false;
      }
      using ( RegistryKey key = Registry.CurrentUser.CreateSubKey ( keyPath ) ) {     // Errors throw exceptions.
        if ( key.GetValue ( name ) as string!=value ) {
          key.SetValue ( name, value );
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Writes an empty value of kind None, the form used for OpenWithProgids entries; only the
    /// value name matters.
    /// </summary>
    private static bool setKeyNoneValue ( string keyPath, string name ) {               // name=null targets the unnamed default value.
      if ( readOnlyMode ) {
        using ( RegistryKey key = Registry.CurrentUser.OpenSubKey ( keyPath ) ) {       // Errors return null.
          if ( key==null || key.GetValue ( name )==null ) { return true; }
        }
        return false;
      }
      using ( RegistryKey key = Registry.CurrentUser.CreateSubKey ( keyPath ) ) {     // Errors throw exceptions.
        if ( key.GetValue ( name )==null ) {
          if ( onWindows ) key.SetValue ( name, new byte[0], RegistryValueKind.None );
          else key.SetValue ( name, "" );                                       // Mono reads an empty byte array back as null.
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Subkeys are removed before their parent because DeleteSubKey fails on a key that still has
    /// children. Returns false when the key is absent.
    /// </summary>
    private static bool deleteKey ( string keyPath ) {  // Delete every leaf until the specified key is empty of subkeys, then delete the specified key itself.
      RegistryKey key = Registry.CurrentUser.OpenSubKey ( keyPath );
      if ( key==null ) { return false; }   // Not storing anything at that keyPath, don't have to delete anything.
      string[] subs = key.GetSubKeyNames ();
      if ( subs!=null ) {                     // Recursively find and delete all subkeys with no subkeys, until we don't have subkeys left.
        for ( int i = 0, iLimit = subs.Length; i<iLimit; i++ ) {
          if ( !deleteKey ( keyPath+"\\"+subs[i] ) ) {
            key.Close ();
            return false;
          }
        }
      }
      key.Close ();
      if ( !readOnlyMode ) {
        try {
          Registry.CurrentUser.DeleteSubKey ( keyPath, true );    // Deletes only this key, if no subkeys (we ensured there are none by our recursive search).
        } catch {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Returns true only when the value existed and was, or in readOnlyMode would have been,
    /// removed.
    /// </summary>
    private static bool deleteKeyValue ( string keyPath, string name ) {                // name=null targets the unnamed default value.
      RegistryKey key = Registry.CurrentUser.OpenSubKey ( keyPath, !readOnlyMode );     // If subkey does not exist, will return false.
      if ( key==null ) { return false; }
      if ( readOnlyMode ) {
        try {
          if ( key.GetValue ( name )==null ) { key.Close (); return false; }
        } catch {
          key.Close ();
          return false;
        }
      } else {
        try {
          key.DeleteValue ( name, true );     // Can throw an exception if key doesn't exist or other problems.
        } catch {
          key.Close ();
          return false;
        }
      }
      key.Close ();
      return true;
    }

    public static bool isAdmin () { classInit (); return userIsAdmin; }
    /// <summary>
    /// In readOnlyMode it always proceeds, since nothing is written.
    /// </summary>
    public static bool canProceed () { classInit (); return !requireAdmin || userIsAdmin || readOnlyMode; }

    public static string launchSelfAsAdmin ( string arg ) {
      classInit ();
      ProcessStartInfo info;
      if ( arg!=null ) {
        info = new ProcessStartInfo ( appPath, arg);
      } else {
        info = new ProcessStartInfo ( appPath );
      }
      info.UseShellExecute = true;
      info.Verb = "runas";
      try {
        Process.Start ( info );
      } catch (System.ComponentModel.Win32Exception e) {
        // 1223 is returned when the user declines the elevation prompt.
        if ( e.NativeErrorCode==1223 ) {                  // System API error code for UAC canceled by user.
          return "Canceled";
        }
        return e.ToString ();
      }
      return null;
    }

    public static void setAppPath ( string appPath ) {
      classInit ();
      if ( appPath==null || appPath.Length==0 ) {
        MyFileAssoc.appPath = System.Reflection.Assembly.GetEntryAssembly ().Location;
      } else {
        MyFileAssoc.appPath = appPath;
      }
    }

    public static bool deleteExtension ( string extension ) {
      bool didSomething = false;
      if ( !canProceed () ) return false;
      didSomething |= deleteKey ( @"Software\Classes\"+extension );
      didSomething |= deleteKey ( @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\"+extension );
      return didSomething;
    }

    /// <summary>
    /// A digits-only icon is taken as an index into this program's own file; any other text is
    /// stored as a full icon location.
    /// </summary>
    public static bool associateFileType ( string extension, string progID, string desc, string icon ) {
      if ( !canProceed () ) return false;
      bool didSomething = false;                                          // Any change at all means we return "true" at end.
      didSomething |= setKeyValue ( @"Software\Classes\"+progID, null, desc );
      if ( icon!=null && icon.Length!=0 ) {
        int idx;
        if ( int.TryParse ( icon, out idx ) ) {
          didSomething |= setKeyValue ( @"Software\Classes\"+progID+@"\DefaultIcon", null, "\""+appPath+"\","+icon );
        } else {
          didSomething |= setKeyValue ( @"Software\Classes\"+progID+@"\DefaultIcon", null, icon );
        }
      }
      // The %1 is quoted so paths with spaces are passed as a single argument.
      didSomething |= setKeyValue ( @"Software\Classes\"+progID+@"\shell\open\command", null, "\""+appPath+"\" \"%1\"" );
      didSomething |= setKeyNoneValue ( @"Software\Classes\"+extension+"\\OpenWithProgids", progID );           // Earliest ID gets used to show icon if no other rules apply.
      didSomething |= setKeyNoneValue ( @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\"+extension+"\\OpenWithProgids", progID );
      return didSomething;
    }

    /// <summary>
    /// The arrays must all have at least startIndex+numEntries entries.
    /// </summary>
    public static bool associateFileTypes ( int startIndex, int numEntries, string[] extension, string[] progID, string[] desc, string[] icon ) {
      if ( !canProceed () ) return false;
      bool didSomething = false;                                          // Any change at all means we return "true" at end.
      for ( int i=startIndex; i<startIndex+numEntries; i++ ) {
        didSomething |= associateFileType ( extension[i], progID[i], desc[i], icon[i] );
      }
      return didSomething;
    }

    public static bool associateFileTypes ( string[] extension, string[] progID, string[] desc, string[] icon ) {
      return associateFileTypes ( 0, extension.Length, extension, progID, desc, icon );
    }

    public static bool associateFileTypes ( string[] extensions, string progID, string desc, string icon ) {
      if ( !canProceed () ) return false;
      bool didSomething = false;                                          // Any change at all means we return "true" at end.
      didSomething |= setKeyValue ( @"Software\Classes\"+progID, null, desc );
      if ( icon!=null && icon.Length!=0 ) {
        int idx;
        if ( int.TryParse ( icon, out idx ) ) {
          didSomething |= setKeyValue ( @"Software\Classes\"+progID+@"\DefaultIcon", null, "\""+appPath+"\","+icon );
        } else {
          didSomething |= setKeyValue ( @"Software\Classes\"+progID+@"\DefaultIcon", null, icon );
        }
      }
      didSomething |= setKeyValue ( @"Software\Classes\"+progID+@"\shell\open\command", null, "\""+appPath+"\" \"%1\"" );
      for ( int i = 0, iLimit = extensions.Length; i<iLimit; i++ ) {  // Earliest ID gets used to show icon if no other rules apply.
        didSomething |= setKeyNoneValue ( @"Software\Classes\"+extensions[i]+"\\OpenWithProgids", progID );
        didSomething |= setKeyNoneValue ( @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\"+extensions[i]+"\\OpenWithProgids", progID );
      }
      return didSomething;
    }

    public static bool unassociateFileType ( string extension, string progID ) {
      bool didSomething = false;
      if ( !canProceed () ) return false;
      didSomething |= deleteKeyValue ( @"Software\Classes\"+extension+"\\OpenWithProgids", progID );
      didSomething |= deleteKeyValue ( @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\"+extension+"\\OpenWithProgids", progID );
      return didSomething;
    }

    /// <summary>
    /// Extensions are unlinked before the ProgID key is removed, so no OpenWithProgids entry is
    /// left pointing at a deleted ProgID.
    /// </summary>
    public static bool unassociateFileTypes ( string[] extensions, string progID, bool deleteProgID ) {
      if ( !canProceed () ) return false;
      bool didSomething = false;
      if ( extensions!=null ) {
        for ( int i = 0, iLimit = extensions.Length; i<iLimit; i++ ) {
          didSomething |= deleteKeyValue ( @"Software\Classes\"+extensions[i]+"\\OpenWithProgids", progID );
          didSomething |= deleteKeyValue ( @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\"+extensions[i]+"\\OpenWithProgids", progID );
        }
      }
      if ( deleteProgID ) {
        didSomething |= deleteKey ( @"Software\Classes\"+progID );
      }
      return didSomething;
    }

    public static void issueNotification () {
      if ( onWindows ) SHChangeNotify ( SHCNE_ASSOCCHANGED, SHCNF_IDLIST, System.IntPtr.Zero, System.IntPtr.Zero );
    }
  }
}
