using Bobasoft;
using PD.Core.PDSettings;

namespace ProcessDocumentor.Metro.Models
{
	/// <summary>
	/// Observable mirror of an OptionEntry: a checkbox state plus one value, raising change
	/// notifications for binding.
	/// </summary>
	public class OptionEntryModel<T> : ObservableObject
	{
		private bool _isChecked;
		private T _value;

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionEntryModel{T}"/> class.
		/// </summary>
		public OptionEntryModel()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionEntryModel{T}"/> class.
		/// </summary>
		/// <param name="isChecked">if set to <c>true</c> [is checked].</param>
		/// <param name="value">The value.</param>
		public OptionEntryModel(bool isChecked, T value)
		{
			_isChecked = isChecked;
			_value = value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is checked.
		/// </summary>
		/// <value>
		/// <c>true</c> if ischecked; otherwise, <c>false</c>.
		/// </value>
		public bool IsChecked
		{
			get { return _isChecked; }
			// SetProperty is expected to notify only when the value actually changes.
			set { SetProperty(ref _isChecked, value); }
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public T Value
		{
			get { return _value; }
			set { SetProperty(ref _value, value); }
		}

		/// <summary>
		/// Sets the specified option.
		/// </summary>
		/// <param name="option"></param>
		public void Set(OptionEntry<T> option)
		{
			// Copies both fields through the property setters, so bound views see each change.
			Set(option.IsChecked, option.Value);
		}

		/// <summary>
		/// Sets the specified is checked.
		/// </summary>
		/// <param name="isChecked">if set to <c>true</c> [ischecked].</param>
		/// <param name="value">The value.</param>
		public void Set(bool isChecked, T value)
		{
			// IsChecked is set before Value, so listeners reacting to the checkbox may still see
			// the old value.
			IsChecked = isChecked;
			Value = value;
		}
	}

    /// <summary>
    /// Two-value variant of OptionEntryModel, for options whose checkbox governs a pair of
    /// settings.
    /// </summary>
    public class OptionEntryModel<T1, T2> : ObservableObject
    {
        private bool _isChecked;
        T1 _value1;
        T2 _value2;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionEntryModel{T1, T2}"/> class.
        /// </summary>
        public OptionEntryModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionEntryModel{T1, T2}"/> class.
        /// </summary>
        /// <param name="isChecked">if set to <c>true</c> [is checked].</param>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        public OptionEntryModel(bool isChecked, T1 value1, T2 value2)
        {
            _isChecked = isChecked;
            _value1 = value1;
            _value2 = value2;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if ischecked; otherwise, <c>false</c>.
        /// </value>
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }

        /// <summary>
        /// Gets or sets the value1.
        /// </summary>
        /// <value>
        /// The Value1.
        /// </value>
        public T1 Value1
        {
            get { return _value1; }
            set { SetProperty(ref _value1, value); }
        }

        /// <summary>
        /// Gets or sets the value2.
        /// </summary>
        /// <value>
        /// The Value2.
        /// </value>
        public T2 Value2
        {
            get { return _value2; }
            set { SetProperty(ref _value2, value); }
        }

        /// <summary>
        /// Sets the specified option.
        /// </summary>
        /// <param name="option"></param>
        public void Set(OptionEntry<T1, T2> option)
        {
            Set(option.IsChecked, option.Value1, option.Value2);
        }

        /// <summary>
        /// Sets the specified is checked.
        /// </summary>
        /// <param name="isChecked">if set to <c>true</c> [ischecked].</param>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        public void Set(bool isChecked, T1 value1, T2 value2)
        {
            // Three separate notifications are raised, one per field, in this order.
            IsChecked = isChecked;
            Value1 = value1;
            Value2 = value2;
        }
    }

	/// <summary>
	/// Writes model state back into the stored option, the reverse of OptionEntryModel.Set.
	/// </summary>
	public static class OptionEntryExtensions
	{
		/// <summary>
		/// Sets the specified variable.
		/// </summary>
		/// <param name="option">The option.</param>
		/// <param name="model">The model.</param>
		public static void Set<T>(this OptionEntry<T> option, OptionEntryModel<T> model)
		{
			option.Set(model.IsChecked, model.Value);
		}

        /// <summary>
        /// Sets the specified variable.
        /// </summary>
        /// <param name="option">The option.</param>
        /// <param name="model">The model.</param>
        public static void Set<T1, T2>(this OptionEntry<T1, T2> option, OptionEntryModel<T1, T2> model)
        {
            option.Set(model.IsChecked, model.Value1, model.Value2);
        }
	}
}
