using System;

namespace PD.Core.PDSettings
{
    /// <summary>
    /// Marks a settings section. Implementations are [Serializable] with a parameterless
    /// constructor that sets their defaults.
    /// </summary>
    public interface ISettings
    {
    }

    public interface ISettingsManager
    {
        T Get<T>() where T : class, ISettings;
        void Load();
        void Save();
    }

    /// <summary>
    /// An option that can be switched on and off and carries a value.
    /// </summary>
    [Serializable]
    public class OptionEntry<T>
    {
        public OptionEntry(bool isChecked, T value)
        {
            Set(isChecked, value);
        }

        public bool IsChecked { get; set; }
        public T Value { get; set; }

        public void Set(bool isChecked, T value)
        {
            IsChecked = isChecked;
            Value = value;
        }
    }

    [Serializable]
    public class OptionEntry<T1, T2>
    {
        public OptionEntry(bool isChecked, T1 value1, T2 value2)
        {
            Set(isChecked, value1, value2);
        }

        public bool IsChecked { get; set; }
        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }

        public void Set(bool isChecked, T1 value1, T2 value2)
        {
            IsChecked = isChecked;
            Value1 = value1;
            Value2 = value2;
        }
    }
}
