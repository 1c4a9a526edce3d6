using System.Configuration;

namespace GarvaRo.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            // Mono's settings provider saves a setting that still holds its default as an empty
            // value, so every setting is set to its own value before saving.
            this.SettingsSaving += (sender, e) =>
            {
                foreach (SettingsProperty property in this.Properties)
                {
                    this[property.Name] = this[property.Name];
                }
            };
        }
    }
}
