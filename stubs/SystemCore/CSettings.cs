// Stand-in for the SystemCore library's CSettings (the maker's own, not to be had): edits and saves the
// user settings of an ApplicationSettingsBase type.
using System;
using System.Configuration;
using System.Globalization;

namespace SystemCore
{
    public class CSettings
    {
        private ApplicationSettingsBase settings;

        public void LoadSettings(Type settingsType)
        {
            this.settings = (ApplicationSettingsBase)Activator.CreateInstance(settingsType, true);
        }

        public void SetValue(string name, object value)
        {
            CSettingsExtension.ChangeValue(this.settings, name, value);
        }

        public void SaveSettings()
        {
            this.settings.Save();
        }
    }

    public static class CSettingsExtension
    {
        public static void SetValue(this ApplicationSettingsBase settings, string name, object value)
        {
            CSettingsExtension.ChangeValue(settings, name, value);
            settings.Save();
        }

        internal static void ChangeValue(ApplicationSettingsBase settings, string name, object value)
        {
            Type type = settings.Properties[name].PropertyType;
            settings[name] = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
