// Stand-in for the host's FeatureGenerics.ViewModel: feature view models and their parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FeatureGenerics.ViewModel
{
    /// <summary>
    /// A named value of a feature.
    /// </summary>
    public abstract class Parameter
    {
        protected Parameter(string name, string description)
        {
            Name = name;
        }

        public string Name { get; }

        public string Unit { get; set; }

        public event EventHandler ValueChanged;

        internal abstract bool IsWithinRange { get; }

        internal abstract void CopyFrom(Parameter other);

        internal abstract bool ValueEquals(Parameter other);

        protected void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A parameter holding a value of type T, within Min..Max once a limit is set.
    /// </summary>
    public class Parameter<T> : Parameter
    {
        private T _value, _min, _max;
        private bool _limited;

        public Parameter(string name, string description)
            : base(name, description)
        {
        }

        public T Value
        {
            get { return _value; }
            set { _value = value; OnValueChanged(); }
        }

        public T Min
        {
            get { return _min; }
            set { _min = value; _limited = true; }
        }

        public T Max
        {
            get { return _max; }
            set { _max = value; _limited = true; }
        }

        internal override bool IsWithinRange =>
            !_limited || (Comparer<T>.Default.Compare(_value, _min) >= 0 && Comparer<T>.Default.Compare(_value, _max) <= 0);

        internal override void CopyFrom(Parameter other)
        {
            var source = (Parameter<T>)other;
            _min = source._min;
            _max = source._max;
            _limited = source._limited;
            Value = source._value;
        }

        internal override bool ValueEquals(Parameter other)
        {
            return EqualityComparer<T>.Default.Equals(_value, ((Parameter<T>)other)._value);
        }

        public override string ToString()
        {
            return Convert.ToString(_value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The values of one feature, as the host shows and edits them.
    /// </summary>
    public abstract class FeatureViewModel
    {
        protected bool _enabled;

        protected FeatureViewModel(string featureId, string readableName, int featureVersion, int? featureIdExtension)
        {
            FeatureId = featureId;
            ReadableName = readableName;
            FeatureVersion = featureVersion;
            FeatureIdExtension = featureIdExtension;
        }

        /// <summary>
        /// Raised when the values change; true when a parameter was edited, false when the model was copied.
        /// </summary>
        public event Action<bool> ViewModelChanged;

        public string FeatureId { get; }

        public string ReadableName { get; }

        public int FeatureVersion { get; }

        public int? FeatureIdExtension { get; }

        public bool FeatureEnabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool HasEnabled { get; set; }

        public Dictionary<string, Parameter> Parameters { get; protected set; }

        public bool IsValid => Parameters.Values.All(parameter => parameter.IsWithinRange);

        public abstract void InitializeParameterDictionary();

        public abstract object Clone();

        public abstract bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration);

        public abstract bool ExtendedEquals(FeatureViewModel other);

        /// <summary>
        /// Copies the enabled state and each parameter's value and limits.
        /// </summary>
        public virtual void Copy(FeatureViewModel model)
        {
            _enabled = model._enabled;
            HasEnabled = model.HasEnabled;
            foreach (var pair in model.Parameters)
            {
                Parameters[pair.Key].CopyFrom(pair.Value);
            }
        }

        public bool Validate()
        {
            return IsValid;
        }

        protected bool ParametersAreEqualExcept(List<string> keys, FeatureViewModel other)
        {
            return Parameters.All(pair => keys.Contains(pair.Key) || pair.Value.ValueEquals(other.Parameters[pair.Key]));
        }

        protected void InvokeViewModelChanged(bool edited)
        {
            ViewModelChanged?.Invoke(edited);
        }

        protected void SubscribeEvents()
        {
            foreach (var parameter in Parameters.Values)
            {
                parameter.ValueChanged += OnParameterValueChanged;
            }
        }

        protected void UnsubscribeEvents()
        {
            foreach (var parameter in Parameters.Values)
            {
                parameter.ValueChanged -= OnParameterValueChanged;
            }
        }

        private void OnParameterValueChanged(object sender, EventArgs e)
        {
            InvokeViewModelChanged(true);
        }
    }
}
