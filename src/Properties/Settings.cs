using System.Configuration;

namespace DataManager.Properties
{
    /// <summary>
    /// The program's settings, saved per user: the server's base URL and the last user who signed
    /// in.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("http://localhost:8080/")]
        public string baseurl
        {
            get { return (string)this["baseurl"]; }
            set { this["baseurl"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string lastuser
        {
            get { return (string)this["lastuser"]; }
            set { this["lastuser"] = value; }
        }
    }
}
