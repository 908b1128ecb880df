/*
 * Three user-scoped settings behind one shared instance. Each property reads and writes the base
 * class indexer under its own name, so each key string must match its property name; the
 * attributes give the scope and defaults.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Platform.Properties {
  // The application's user settings (Visual Studio's Settings.settings): the text data of
  // AppCore and the preference list of MyPrefs.
  internal sealed class Settings : ApplicationSettingsBase {
    /// <summary>
    /// Synchronized wraps the instance for use from several threads.
    /// </summary>
    private static Settings defaultInstance = (Settings)Synchronized(new Settings());

    public static Settings Default {
      get { return defaultInstance; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string TextData {
      get { return (string)this["TextData"]; }
      set { this["TextData"] = value; }
    }

    [UserScopedSetting]
    public StringCollection Values {
      get { return (StringCollection)this["Values"]; }
      set { this["Values"] = value; }
    }

    /// <summary>
    /// A new settings store starts with this set to true.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("True")]
    public bool UpgradeRequired {
      get { return (bool)this["UpgradeRequired"]; }
      set { this["UpgradeRequired"] = value; }
    }
  }
}
