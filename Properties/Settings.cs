/*
 * Keeps four user-scoped switches between runs through ApplicationSettingsBase; each property
 * reads and writes the stored entry under its own name, and the attribute default applies until a
 * value is saved.
 */
using System.Configuration;

namespace Pelbemex.GarleDor.Properties
{
    /// <summary>
    /// The user's settings, kept between runs.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this one instance for locked access and returns it, so the cast
        /// holds.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowTipsAtStartup
        {
            get { return (bool)this["ShowTipsAtStartup"]; }
            set { this["ShowTipsAtStartup"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseOSK
        {
            get { return (bool)this["UseOSK"]; }
            set { this["UseOSK"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RunFullscreen
        {
            get { return (bool)this["RunFullscreen"]; }
            set { this["RunFullscreen"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoGridRezie
        {
            // The key must match the property name as spelled here, or the lookup fails at run
            // time.
            get { return (bool)this["AutoGridRezie"]; }
            set { this["AutoGridRezie"] = value; }
        }
    }
}
