/*
 * Keeps the app's preferences as one flat string collection in the application settings, loaded
 * once and saved back in batches. classInit must run first: it loads the collection and, if the
 * user.config file fails to load, restores a user.bak copy once. If that still fails, it asks
 * whether to delete the file, and after a clean load it refreshes the backup. Entries are pairs: a
 * label made of "~" plus the identifier, followed by its value text. The typed read and write
 * methods find the label and use the slot after it. Writes only request a save; classProcess,
 * called with a running time, saves after a pause or a maximum wait, and flush saves at once.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Configuration;
using Platform.Properties;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Rendering.Platform;
using System.Text;
using Rendering.Core;

namespace Tools.Platform {
  static class MyPrefs
  {
    /// <summary>
    /// When true, every write and delete returns at once without touching the values; classInit
    /// sets it when the settings still could not be loaded at its end. Reads keep working on the
    /// in-memory collection.
    /// </summary>
    public static bool disableWrite = false;

    /// <summary>
    /// Time, as passed to classProcess, at which the first request of the not yet saved burst was
    /// noticed; with flushTimeLastInvoked it sets the two save deadlines.
    /// </summary>
    private static double flushTimeFirstInvoked = 0;
    private static double flushTimeLastInvoked = 0;
    /// <summary>
    /// Set by each write and delete; classProcess turns it into a pending save on its next call.
    /// </summary>
    private static bool flushRequested = false;
    /// <summary>
    /// True from the classProcess call that noticed a request until flush saves.
    /// </summary>
    private static bool flushPending = false;

    //Call it before or after closing the settings file, it doesn't matter.
    public static void trashPreferences(string installCompanyName, string installProductName) {
      // Removes this product's per-user settings folders under the local application data folder,
      // inside a folder named after the company; any missing folder makes it return quietly.
      string path;

      try {
        path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
      }
      catch {
        path = null;
      }

      if (path == null) {
        return;
      }

      // Spaces become underscores in both names, so a company name "A B" is looked up as the
      // folder "A_B".
      path += "\\" + installCompanyName.Replace(' ', '_');

      if (!Directory.Exists(path)) {
        return;
      }

      DirectoryInfo di;

      try {
        di = new DirectoryInfo(path);
      }
      catch {
        di = null;
      }

      if (di == null) {
        return;
      }

      string s = installProductName.Replace(' ', '_') + ".";
      // Stays true only if every subfolder of the company folder is deleted here; a company folder
      // with no subfolders at all is therefore removed as well.
      bool allGone = true;

      foreach (DirectoryInfo subdir in di.GetDirectories()) {
        // The trailing "." keeps a product whose name only starts with this one from matching on
        // its own; the folder name must also start with the string.
        if (subdir.Name.StartsWith(s, StringComparison.Ordinal)) {
          // Folders containing ".vshost" are kept, and keeping one also keeps the company folder.
          if (!subdir.Name.Contains(".vshost")) {
            Directory.Delete(subdir.FullName, true);
          }
          else {
            //This handles deleting the new user.config path in setup, skipping the .vshost path.
            allGone = false;
          }
        }
        else {
          // A folder of another product keeps the company folder in place.
          allGone = false;
        }
      }

      if (allGone) {
        Directory.Delete(path, true);
      }
    }

    private static string ToBase32StringSuitableForDirName(byte[] buff) {
      char[] digits = { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o', 'p',
                        'q', 'r', 's', 't', 'u', 'v', 'w', 'x', 'y', 'z', '0', '1', '2', '3', '4', '5' };
      StringBuilder sb = new StringBuilder();
      byte b0, b1, b2, b3, b4;
      int l, s, i;

      l = buff.Length;
      s = 0;

      do {
        b0 = (s < l) ? buff[s++] : (byte)0;
        b1 = (s < l) ? buff[s++] : (byte)0;
        b2 = (s < l) ? buff[s++] : (byte)0;
        b3 = (s < l) ? buff[s++] : (byte)0;
        b4 = (s < l) ? buff[s++] : (byte)0;

        sb.Append(digits[b0 & 0x1f]);
        sb.Append(digits[b1 & 0x1f]);
        sb.Append(digits[b2 & 0x1f]);
        sb.Append(digits[b3 & 0x1f]);
        sb.Append(digits[b4 & 0x1f]);
        sb.Append(digits[((b0 & 0xe0) >> 5) | ((b3 & 0x60) >> 2)]);
        sb.Append(digits[((b1 & 0xe0) >> 5) | ((b4 & 0x60) >> 2)]);

        i = ((b2 & 0xe0) >> 5);

        if ((b3 & 0x80) != 0) {
          i |= 0x08;
        }

        if ((b4 & 0x80) != 0) {
          i |= 0x10;
        }

        sb.Append(digits[i]);
      } while (s < l);

      return sb.ToString();
    }

    /// <summary>
    /// Returns the path of the per-user settings file; when that file fails to parse, the exception
    /// still names the file, so the path is taken from it instead of failing.
    /// </summary>
    public static string getPathToPrefs() {
      try {
        return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
      }
      catch (ConfigurationErrorsException e) {
        return e.Filename;
      }
    }

    /// <summary>
    /// Marks label entries in theValues: identifier "zoom" is stored as "~zoom" with its value, for
    /// example "1.5", in the next slot.
    /// </summary>
    private static string labelPrefix = "~";
    /// <summary>
    /// The flat label/value list; null until classInit, which ends by putting an empty collection
    /// in place of null, so every read and write needs classInit first.
    /// </summary>
    private static StringCollection theValues = null;
    /// <summary>
    /// Set the first time the user.bak copy is tried, so a failing restore is not attempted again;
    /// it also stops the backup from being refreshed later in the session.
    /// </summary>
    private static bool classBackupUsed = false;

    /// <summary>
    /// Makes repeat classInit calls return at once; cleared only to run the load again after the
    /// file is replaced or deleted.
    /// </summary>
    private static bool classInitialized = false;

    public static void classInit() {
      string path = null;
      bool error;

      if (classInitialized) {
        return;
      }

      classInitialized = true;

      error = false;

      // A parse failure still names the file through the exception, which the recovery below
      // needs; any other failure leaves path null, which skips the backup restore.
      try {
        path = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
      }
      catch (ConfigurationErrorsException e) {
        path = e.Filename;
        error = true;
      }
      catch {
        error = true;
      }

      // Carries settings over from a previous version's file when the flag asks for it, then
      // clears the flag and saves so this happens once; any failure here is ignored.
      if ((!error) && Settings.Default.UpgradeRequired) {
        try {
          Settings.Default.Upgrade();
          Settings.Default.UpgradeRequired = false;
          Settings.Default.Save();
        }
        catch {
        }
      }

      if (!error) {
        try {
          theValues = Settings.Default.Values;
        }
        catch {
          //error occurs when values file path is a specified file name but the file is corrupt.
          error = true;

          theValues = null;
        }
      }

      // One restore attempt: ".../user.config" is overwritten from ".../user.bak" and the whole
      // load runs again with classInitialized cleared. The nested call sets all the state, so this
      // call just returns.
      if (error && !classBackupUsed && (path != null)) {
        classBackupUsed = true;

        string bakPath = path.Replace("user.config", "user.bak");

        if (File.Exists(bakPath)) {
          File.Copy(bakPath, path, true);
          classInitialized = false;
          classInit();
          return;
        }
      }

      // Still failing: the user either deletes the file and the load runs again from scratch, or
      // keeps it, and the session runs with writes disabled.
      if (error) {
        string s = "\r\n";

        if (MessageBox.Show(path + s + s + "The user settings file appears to be corrupt. Your current app preferences and statistics can not be retrieved. The user settings file can be deleted so that a new one can be created. Do you wish to delete the user settings file?" + s + s + "You can safely proceed without deleting it, and no data will be loaded or saved.", "Corrupt user settings", MessageBoxButtons.YesNo) == DialogResult.Yes) {
          File.Delete(path);
          MessageBox.Show(path + s + s + "The user settings file has been deleted. A new user settings file will be created." + s + s + "If you ever used an earlier version of the app, it is possible that its last known settings will be copied.");
          classInitialized = false;
          classInit();
          return;
        }
        else {
          MessageBox.Show(path + s + s + "The user settings file will be left as is. No app preferences will be recorded or retrieved during this session.");
        }
      }

      // The backup is refreshed only after a clean load that did not come from the backup, so a
      // corrupt file never overwrites a good copy.
      // Mono keeps its settings elsewhere and never writes this path, so there is nothing to copy.
      if ((!error) && (!classBackupUsed) && File.Exists(path)) {
        //Copy to bakPath is successful only if no error occurred.
        //If error in loading config, backup was used.
        File.Copy(path, path.Replace("user.config", "user.bak"), true);
      }

      // Also covers a failed load, so reads return their defaults instead of throwing.
      if (theValues == null) {
        theValues = new StringCollection();
      }

      disableWrite = error;

      // Starts with no save pending, whatever an earlier run left.
      flushTimeFirstInvoked = 0.0;
      flushTimeLastInvoked = 0.0;

      flushRequested = false;
      flushPending = false;
    }

    public static void classDispose() {
    }

    /// <summary>
    /// Call regularly with a rising time. A request counts from the next classProcess call, not
    /// from the write itself. A save happens once more than 2 units pass without a new request, or
    /// more than 30 since the first request of the burst, so constant writing still gets saved.
    /// Example: requests noticed at 0, 1 and 2 save on the first call after 4; a request at every
    /// unit from 0 saves on the first call after 30.
    /// </summary>
    public static void classProcess(double currentTime) {
      if (flushRequested) {
        if (!flushPending) {
          flushTimeFirstInvoked = currentTime;
        }

        flushTimeLastInvoked = currentTime;
        flushRequested = false;
        flushPending = true;
      }

      if (!flushPending) {
        return;
      }

      if (((currentTime - flushTimeLastInvoked) > 2) || ((currentTime - flushTimeFirstInvoked) > 30.0)) {
        flush();
      }
    }

    /// <summary>
    /// Saves only when something is pending or requested. Both flags are cleared before saving, so
    /// a failed save is not tried again until another write or delete asks for one.
    /// </summary>
    public static void flush() {
      if (flushPending || flushRequested) {
        flushPending = false;
        flushRequested = false;

        //Need this try catch block for error of repeatedly squeezing settings value file into the settings value file when it is out of sync with settings management somehow.
        try {
          Settings.Default.Values = theValues;
          Settings.Default.Save();
        }
        catch {
        }
      }
    }

    /// <summary>
    /// Looks for the label only; the match is exact and case-sensitive.
    /// </summary>
    public static bool prefExists(string identifier) {
      if (theValues.IndexOf(labelPrefix + identifier) == -1) {
        return false;
      }

      return true;
    }

    public static void deletePref(string identifier, bool doFlush) {
      if (disableWrite) {
        return;
      }

      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i != -1) {
        // The label goes first; its value then moves down to index i, and the second RemoveAt
        // takes it, which keeps the remaining pairs aligned.
        theValues.RemoveAt(i);
        theValues.RemoveAt(i); //removes next index into a now-empty index.  hack
        flushRequested = true;

        // doFlush saves now instead of waiting for classProcess.
        if (doFlush) {
          flush();
        }
      }
    }

    public static void deletePref(string identifier) {
      deletePref(identifier, false);
    }

    /// <summary>
    /// Overwrites the slot after an existing label, or appends a new label/value pair at the end;
    /// nothing is saved until a flush. Booleans are stored as "True" or "False".
    /// </summary>
    public static void writeBoolean(string identifier, bool value) {
      if (disableWrite) {
        return;
      }

      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        theValues.Add(labelPrefix + identifier);
        theValues.Add(value.ToString(CultureInfo.InvariantCulture));
      }
      else {
        theValues[i + 1] = value.ToString(CultureInfo.InvariantCulture);
      }

      flushRequested = true;
    }

    public static void writeByte(string identifier, byte value) {
      if (disableWrite) {
        return;
      }

      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        theValues.Add(labelPrefix + identifier);
        theValues.Add(value.ToString(CultureInfo.InvariantCulture));
      }
      else {
        theValues[i + 1] = value.ToString(CultureInfo.InvariantCulture);
      }

      flushRequested = true;
    }

    public static void writeInt(string identifier, int value) {
      if (disableWrite) {
        return;
      }

      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        theValues.Add(labelPrefix + identifier);
        theValues.Add(value.ToString(CultureInfo.InvariantCulture));
      }
      else {
        theValues[i + 1] = value.ToString(CultureInfo.InvariantCulture);
      }

      flushRequested = true;
    }

    /// <summary>
    /// The invariant culture writes "." as the decimal separator whatever the user's locale,
    /// matching the parse in readFloat.
    /// </summary>
    public static void writeFloat(string identifier, float value) {
      if (disableWrite) {
        return;
      }

      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        theValues.Add(labelPrefix + identifier);
        theValues.Add(value.ToString(CultureInfo.InvariantCulture));
      }
      else {
        theValues[i + 1] = value.ToString(CultureInfo.InvariantCulture);
      }

      flushRequested = true;
    }

    public static void writeDouble(string identifier, double value) {
      if (disableWrite) {
        return;
      }

      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        theValues.Add(labelPrefix + identifier);
        theValues.Add(value.ToString(CultureInfo.InvariantCulture));
      }
      else {
        theValues[i + 1] = value.ToString(CultureInfo.InvariantCulture);
      }

      flushRequested = true;
    }

    public static void writeString(string identifier, string value) {
      if (disableWrite) {
        return;
      }

      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        theValues.Add(labelPrefix + identifier);
        theValues.Add(value);
      }
      else {
        theValues[i + 1] = value;
      }

      flushRequested = true;
    }

    public static void writeMyString(string identifier, Rendering.Platform.MyString value) {
      if (disableWrite) {
        return;
      }

      value.builderFlush();

      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        theValues.Add(labelPrefix + identifier);
        theValues.Add(value.theString);
      }
      else {
        theValues[i + 1] = value.theString;
      }

      flushRequested = true;
    }

    /// <summary>
    /// Returns defaultValue when the label is missing or its text does not parse; bool.TryParse
    /// accepts "True" and "False" in any letter case.
    /// </summary>
    public static bool readBoolean(string identifier, bool defaultValue) {
      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        return defaultValue;
      }

      if (!bool.TryParse(theValues[i + 1], out bool result)) {
        return defaultValue;
      }

      return result;
    }

    public static byte readByte(string identifier, byte defaultValue) {
      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        return defaultValue;
      }

      // An out-of-range number such as "300" fails TryParse and also returns defaultValue.
      if (!byte.TryParse(theValues[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte result)) {
        return defaultValue;
      }

      return result;
    }

    public static int readInt(string identifier, int defaultValue) {
      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        return defaultValue;
      }

      if (!int.TryParse(theValues[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int result)) {
        return defaultValue;
      }

      return result;
    }

    public static float readFloat(string identifier, float defaultValue) {
      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        return defaultValue;
      }

      // NumberStyles.Float with the invariant culture accepts a sign, a "." decimal point and
      // exponents like "1.5E-05", but not thousands separators.
      if (!float.TryParse(theValues[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float result)) {
        return defaultValue;
      }

      return result;
    }

    public static double readDouble(string identifier, double defaultValue) {
      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        return defaultValue;
      }

      if (!double.TryParse(theValues[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out double result)) {
        return defaultValue;
      }

      return result;
    }

    /// <summary>
    /// Unlike the typed readers, returns the stored text as is; defaultValue is used only when the
    /// label is absent.
    /// </summary>
    public static string newReadString(string identifier, string defaultValue) {
      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        return defaultValue;
      }

      return theValues[i + 1];
    }

    /// <summary>
    /// target.reset runs before the lookup, so it is applied even when false is returned for a
    /// missing label.
    /// </summary>
    public static bool readMyString(string identifier, Rendering.Platform.MyString target) {
      target.reset(true);

      int i = theValues.IndexOf(labelPrefix + identifier);

      if (i == -1) {
        return false;
      }

      target.theString = theValues[i + 1];

      return true;
    }
  }
}
