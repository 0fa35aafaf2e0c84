namespace EncoderTest.Properties
{
    /// <summary>
    /// The program's stored settings: wcfserviceip, the GarvaRix address LoginWindow checks and
    /// Serviceupdate changes.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("http://127.0.0.1:8085")]
        public string wcfserviceip
        {
            get { return (string)this["wcfserviceip"]; }
            set { this["wcfserviceip"] = value; }
        }
    }
}
