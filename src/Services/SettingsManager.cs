/*
 * Holds one settings object per settings type in memory. Each object is loaded from, and saved to,
 * a string entry in the application's user settings through the injected converter. Load must run
 * before Get: it fills the dictionary, using a new default instance for an empty entry, and Get
 * throws for any type that is not registered. Save serializes only registered types, so a type
 * that failed to load keeps its old stored string. It then persists all entries in one
 * Settings.Default.Save call.
 */
using System;
using System.Collections.Generic;

using Bobasoft;
using Bobasoft.Serialization;

using PD.Common.Logging;
using PD.Core.Logging;
using PD.Core.PDSettings;
using PD.Outputs.PDSettings;

using ProcessDocumentor.Metro.PDSettings;
using ProcessDocumentor.Metro.Properties;

namespace ProcessDocumentor.Metro.Services
{
    public class SettingsManager : ISettingsManager
    {
        private readonly IConverter _converter;
        /// <summary>
        /// Get hands out the stored instance itself, so any changes callers make to it are what
        /// Save later serializes.
        /// </summary>
        private readonly Dictionary<Type, ISettings> _settings = new Dictionary<Type, ISettings>();

        public SettingsManager([Dependency("cryptobinary")] IConverter converter)
        {
            _converter = converter;
        }

        public T Get<T>()
            where T : class, ISettings
        {
            ISettings settings;
            if (_settings.TryGetValue(typeof(T), out settings))
            {
                return (T)settings;
            }

            // Reached, for example, by calling Get<UISettings.Editor>() before Load, or after that
            // type's entry failed to deserialize.
            throw new InvalidOperationException(string.Format("Unsupported settings type: {0}.", typeof(T).Name));
        }

        public void Load()
        {
            // A stored entry that can't be read leaves only its own type unregistered (ReadSettings);
            // a second Load stops at the first duplicate.
            try
            {
                ReadSettings<AppSettings.General>(Settings.Default.AppSettings_General);
                ReadSettings<AppSettings.Hotkeys>(Settings.Default.AppSettings_Hotkeys);
                ReadSettings<AppSettings.Capturing>(Settings.Default.AppSettings_Capturing);
                ReadSettings<AppSettings.Accounts>(Settings.Default.AppSettings_Accounts);
                ReadSettings<AppSettings.License>(Settings.Default.AppSettings_License);
                ReadSettings<ExportSettings.History>(Settings.Default.ExportSettings_History);

                // UI / Metro app
                ReadSettings<UISettings.Layout>(Settings.Default.UISettings_Layout);
                ReadSettings<UISettings.Exporting>(Settings.Default.UISettings_Exporting);
                ReadSettings<UISettings.Drawing>(Settings.Default.UISettings_Drawing);
                ReadSettings<UISettings.Editor>(Settings.Default.UISettings_Editor);
            }
            catch (Exception ex)
            {
                // An exception here skips the remaining ReadSettings calls. Types already read
                // stay registered, and the error is only logged.
                SystemLog.Instance.Warn("SettingsManager.Load()");
                SystemLog.Instance.Error(ex);
            }
        }

        public void Save()
        {
            try
            {
                string serializedSettings;

                // Non-UI
                if (TryWriteSettings<AppSettings.General>(out serializedSettings))
                {
                    Settings.Default.AppSettings_General = serializedSettings;
                }

                if (TryWriteSettings<AppSettings.Hotkeys>(out serializedSettings))
                {
                    Settings.Default.AppSettings_Hotkeys = serializedSettings;
                }

                if (TryWriteSettings<AppSettings.Capturing>(out serializedSettings))
                {
                    Settings.Default.AppSettings_Capturing = serializedSettings;
                }

                if (TryWriteSettings<AppSettings.Accounts>(out serializedSettings))
                {
                    Settings.Default.AppSettings_Accounts = serializedSettings;
                }

                if (TryWriteSettings<AppSettings.License>(out serializedSettings))
                {
                    Settings.Default.AppSettings_License = serializedSettings;
                }

                if (TryWriteSettings<ExportSettings.History>(out serializedSettings))
                {
                    Settings.Default.ExportSettings_History = serializedSettings;
                }

                // UI / Metro app
                if (TryWriteSettings<UISettings.Layout>(out serializedSettings))
                {
                    Settings.Default.UISettings_Layout = serializedSettings;
                }

                if (TryWriteSettings<UISettings.Exporting>(out serializedSettings))
                {
                    Settings.Default.UISettings_Exporting = serializedSettings;
                }

                if (TryWriteSettings<UISettings.Drawing>(out serializedSettings))
                {
                    Settings.Default.UISettings_Drawing = serializedSettings;
                }

                if (TryWriteSettings<UISettings.Editor>(out serializedSettings))
                {
                    Settings.Default.UISettings_Editor = serializedSettings;
                }

                // Nothing reaches disk until this call. If serializing an earlier type throws,
                // this call is skipped, but entries already assigned in memory stay set for any
                // later Save.
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Warn("SettingsManager.Save()");
                SystemLog.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Returns the registered instance, or null when deserializing failed. Load ignores the
        /// return value and relies on the dictionary.
        /// </summary>
        protected T ReadSettings<T>(string setting) where T : class, ISettings, new()
        {
            // A null or empty entry gets new T() registered in its place, so Get works for that
            // type with default values.
            if (!String.IsNullOrEmpty(setting))
            {
                T settings;
                try
                {
                    settings = _converter.Deserialize<T>(setting);
                }
                catch (Exception ex)
                {
                    // A corrupt entry, or one of an older format, is logged and its type is not
                    // registered, so Get for it throws; the types after it still load.
                    SystemLog.Instance.WarnFormat("SettingsManager.Load(): {0}", typeof(T).Name);
                    SystemLog.Instance.Error(ex);
                    return null;
                }
                // This Add is outside the try, so a duplicate key throws out to Load rather than
                // being logged here as a bad entry.
                _settings.Add(typeof(T), settings);

                return settings;
            }

            T defaultSettings = new T();
            _settings.Add(typeof(T), defaultSettings);

            return defaultSettings;
        }

        /// <summary>
        /// Returns false with null output when the type was never registered, for example after its
        /// entry failed to deserialize.
        /// </summary>
        protected bool TryWriteSettings<T>(out string serializedSettings) where T : class, ISettings, new()
        {
            ISettings setting;
            if (_settings.TryGetValue(typeof(T), out setting))
            {
                serializedSettings = _converter.Serialize(setting);

                return true;
            }

            serializedSettings = null;

            return false;
        }
    }
}
