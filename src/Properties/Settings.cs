/*
 * Typed access to settings through ApplicationSettingsBase. Server URL, branch id and update URL
 * are application-scoped and read-only. The four user-scoped values can be written. Every property
 * reads the base indexer by a string key equal to its own name.
 */
using System;
using System.Configuration;

namespace WinUI.Properties
{
    /// <summary>
    /// Настройки приложения (область приложения) и пользователя; значения по умолчанию – в App.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one instance that all callers share, so indexer access is
        /// thread-safe.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:22133/andro")]
        public string ServerUrl => (string)this["ServerUrl"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid AffiliateId => (Guid)this["AffiliateId"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:8000/update.json")]
        public string UpdateUrl => (string)this["UpdateUrl"];

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SettingsUpgraded
        {
            get => (bool)this["SettingsUpgraded"];
            // Written values stay in memory until the settings base's Save is called.
            set => this["SettingsUpgraded"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastServerAddress
        {
            get => (string)this["LastServerAddress"];
            set => this["LastServerAddress"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid LastAffiliateId
        {
            get => (Guid)this["LastAffiliateId"];
            set => this["LastAffiliateId"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastAffiliateName
        {
            get => (string)this["LastAffiliateName"];
            set => this["LastAffiliateName"] = value;
        }
    }
}
