// Stand-in for the Bobasoft framework library's MVVM layer: models with keyed commands, values
// and events, page and window models, and the PageBase / WindowBase views that host them.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bobasoft.Presentation.MVVM
{
    /// <summary>
    /// A keyed command of a model: views bind Command, IsEnable, IsVisible and IsChecked.
    /// </summary>
    public class ModelCommand : ObservableObject, ICommand
    {
        private readonly Action<object> _execute;
        private bool _isEnable = true;
        private bool _isVisible = true;
        private bool _isChecked;

        public ModelCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                if (SetProperty(ref _isEnable, value))
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }

        public bool CanExecute(object parameter)
        {
            return IsEnable;
        }

        public void Execute(object parameter)
        {
            if (IsEnable)
                _execute(parameter);
        }
    }

    /// <summary>
    /// Holds one value of a model; bound as Values[key].Value.
    /// </summary>
    public class ModelValue : ObservableObject
    {
        private object _value;

        public object Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
    }

    /// <summary>
    /// Values are made on first use, so a view may bind a key before the model sets it.
    /// </summary>
    public class ModelValueCollection
    {
        private readonly Dictionary<string, ModelValue> _values = new Dictionary<string, ModelValue>();

        public ModelValue this[string key]
        {
            get
            {
                ModelValue value;
                if (!_values.TryGetValue(key, out value))
                {
                    value = new ModelValue();
                    _values.Add(key, value);
                }
                return value;
            }
        }
    }

    public abstract class ModelBase : ObservableObject
    {
        private bool _isInitialized;
        private bool _isBusy;

        protected ModelBase()
        {
            Commands = new Dictionary<string, ModelCommand>();
            Events = new Dictionary<string, ModelCommand>();
            Values = new ModelValueCollection();
        }

        public Dictionary<string, ModelCommand> Commands { get; private set; }
        public Dictionary<string, ModelCommand> Events { get; private set; }
        public ModelValueCollection Values { get; private set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// Runs Initialize the first time only.
        /// </summary>
        public void InitializeInternal()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        public void AddCommand(string key, Action execute)
        {
            Commands[key] = new ModelCommand(p => execute());
        }

        public void AddCommand<T>(string key, Action<T> execute)
        {
            Commands[key] = new ModelCommand(p => execute(p is T ? (T)p : default(T)));
        }

        public void AddCommand(string key, Action execute, bool isEnabled, bool isVisible)
        {
            AddCommand(key, execute);
            ChangeCommandState(key, isEnabled, isVisible);
        }

        public void ChangeCommandState(string key, bool isEnabled)
        {
            Commands[key].IsEnable = isEnabled;
        }

        public void ChangeCommandState(string key, bool isEnabled, bool isVisible)
        {
            Commands[key].IsEnable = isEnabled;
            Commands[key].IsVisible = isVisible;
        }

        public void AddEvent(string key, Action handler)
        {
            Events[key] = new ModelCommand(p => handler());
        }

        public void AddEvent<T>(string key, Action<T> handler)
        {
            Events[key] = new ModelCommand(p => handler(p is T ? (T)p : default(T)));
        }

        public void SetValue<T>(string key, T value)
        {
            Values[key].Value = value;
        }

        public T GetValue<T>(string key)
        {
            var value = Values[key].Value;
            return value is T ? (T)value : default(T);
        }

        public void NewOrClearValue(string key)
        {
            Values[key].Value = null;
        }
    }

    public abstract class PageModel : ModelBase
    {
        public PageBase Page { get; internal set; }

        public virtual void OnNavigatedTo()
        {
        }

        public virtual void OnNavigatingFrom()
        {
        }

        protected void DoGoBack()
        {
            if (Page.NavigationService != null && Page.NavigationService.CanGoBack)
                Page.NavigationService.GoBack();
        }
    }

    public abstract class WindowModel : ModelBase
    {
        public WindowBase Window { get; internal set; }
    }

    public class PageBase : Page
    {
        private PageModel _model;

        /// <summary>
        /// Links the model to this page, initializes it and makes it the DataContext; bindings
        /// then find the commands Initialize added.
        /// </summary>
        public PageModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                if (value != null)
                {
                    value.Page = this;
                    value.InitializeInternal();
                }
                DataContext = value;
            }
        }
    }

    public class WindowBase : Window
    {
        private WindowModel _model;

        public WindowModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                if (value != null)
                {
                    value.Window = this;
                    value.InitializeInternal();
                }
                DataContext = value;
            }
        }
    }
}
