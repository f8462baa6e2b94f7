using System;
using System.Collections.Generic;
using System.Reflection;
using Bobasoft;

namespace PD.Core.DialogService
{
    /// <summary>
    /// The options a dialog page is opened with, read from the public properties of an object
    /// (usually an anonymous one). Keys ignore case; an absent key reads as null.
    /// </summary>
    public class NavigationContext
    {
        public NavigationContext(object options)
        {
            Options = new NavigationOptions(options);
        }

        public NavigationOptions Options { get; private set; }
    }

    public class NavigationOptions
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public NavigationOptions(object options)
        {
            if (options == null)
                return;

            var type = options.GetType();
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0)
                    _values[property.Name] = property.GetValue(options);
            }

            // A Holder<T>'s value also answers the name of its type, e.g. "LicenseState".
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Holder<>))
                _values[type.GetGenericArguments()[0].Name] = _values["Value"];
        }

        public object this[string key]
        {
            get
            {
                object value;
                return _values.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
