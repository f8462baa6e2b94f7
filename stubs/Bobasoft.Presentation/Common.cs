// Stand-in for the Bobasoft framework library's small helpers: ObservableObject, Holder<T>,
// the string With extension, ClientEnvironment and the serialization converter interface.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Bobasoft
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return SetProperty(ref field, value, ((MemberExpression)property.Body).Member.Name);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Wraps a single value so it can be passed where an object is expected.
    /// </summary>
    public class Holder<T>
    {
        public Holder(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    public static class StringExtensions
    {
        public static string With(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}

namespace Bobasoft.Serialization
{
    public interface IConverter
    {
        string Serialize(object value);
        T Deserialize<T>(string value);
    }
}

namespace Bobasoft.Presentation
{
    public static class ClientEnvironment
    {
        private static readonly string[] DesignerProcesses = { "devenv", "XDesProc", "WpfSurface", "Blend" };

        /// <summary>
        /// True inside a XAML designer's process, where no services are registered.
        /// </summary>
        public static bool IsInDesignMode
        {
            get { return Array.IndexOf(DesignerProcesses, System.Diagnostics.Process.GetCurrentProcess().ProcessName) >= 0; }
        }
    }
}

// The program imports these two namespaces without naming a type from them; a namespace with no
// type doesn't exist for another assembly, so each holds one placeholder.
namespace Bobasoft.Presentation.Input
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bobasoft.Presentation.MVVM.Commands
{
    internal static class NamespacePlaceholder
    {
    }
}
