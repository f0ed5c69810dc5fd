// Stand-in for the host framework's view model base and its parameters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FeatureGenerics.ViewModel
{
    /// <summary>
    /// A feature's settings as the host shows them: parameters by key and the enabled flag.
    /// </summary>
    public abstract class FeatureViewModel
    {
        protected FeatureViewModel(string featureId, string readableName, int featureVersion, int? featureIdExtension)
        {
            FeatureId = featureId;
            ReadableName = readableName;
            FeatureVersion = featureVersion;
            FeatureIdExtension = featureIdExtension;
            HasEnabled = true;
        }

        /// <summary>
        /// Raised when the model changed; the flag is what InvokeViewModelChanged was given.
        /// </summary>
        public event EventHandler<bool> ViewModelChanged;

        public string FeatureId { get; }

        public string ReadableName { get; }

        public int FeatureVersion { get; }

        public int? FeatureIdExtension { get; }

        public Dictionary<string, Parameter> Parameters { get; protected set; }

        public bool HasEnabled { get; set; }

        public bool FeatureEnabled { get; set; }

        public bool IsValid
        {
            get { return Validate(); }
        }

        /// <summary>
        /// True when every parameter is within its limits.
        /// </summary>
        public bool Validate()
        {
            return Parameters.Values.All(parameter => parameter.IsWithinLimits);
        }

        public abstract object Clone();

        public abstract bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration);

        public abstract void InitializeParameterDictionary();

        /// <summary>
        /// Carries the flags and each parameter's value, limits and unit into this model's own
        /// parameters.
        /// </summary>
        public virtual void Copy(FeatureViewModel model)
        {
            HasEnabled = model.HasEnabled;
            FeatureEnabled = model.FeatureEnabled;
            foreach (KeyValuePair<string, Parameter> parameter in Parameters)
            {
                parameter.Value.CopyFrom(model.Parameters[parameter.Key]);
            }
        }

        public bool EqualsWithParams(FeatureViewModel model, bool compareEnable, bool compareConfiguration)
        {
            if (compareEnable && FeatureEnabled != model.FeatureEnabled)
            {
                return false;
            }
            return !compareConfiguration || Parameters.All(parameter => parameter.Value.ValueEquals(model.Parameters[parameter.Key]));
        }

        protected void InvokeViewModelChanged(bool enabledChanged)
        {
            ViewModelChanged?.Invoke(this, enabledChanged);
        }

        protected void SubscribeEvents()
        {
            foreach (Parameter parameter in Parameters.Values)
            {
                parameter.ValueChanged += OnParameterValueChanged;
            }
        }

        protected void UnsubscribeEvents()
        {
            foreach (Parameter parameter in Parameters.Values)
            {
                parameter.ValueChanged -= OnParameterValueChanged;
            }
        }

        private void OnParameterValueChanged(object sender, EventArgs e)
        {
            InvokeViewModelChanged(false);
        }
    }

    /// <summary>
    /// One setting with its key and label.
    /// </summary>
    public abstract class Parameter
    {
        protected Parameter(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public event EventHandler ValueChanged;

        public string Name { get; }

        public string Text { get; }

        public string Unit { get; set; }

        public abstract bool IsWithinLimits { get; }

        public abstract void CopyFrom(Parameter other);

        public abstract bool ValueEquals(Parameter other);

        protected void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A setting of type T; Min and Max count only where set.
    /// </summary>
    public class Parameter<T> : Parameter where T : struct, IComparable<T>
    {
        private T value;

        public Parameter(string name, string text)
            : base(name, text)
        {
        }

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                OnValueChanged();
            }
        }

        public T? Min { get; set; }

        public T? Max { get; set; }

        public override bool IsWithinLimits
        {
            get { return (Min == null || value.CompareTo(Min.Value) >= 0) && (Max == null || value.CompareTo(Max.Value) <= 0); }
        }

        public override void CopyFrom(Parameter other)
        {
            Parameter<T> source = (Parameter<T>)other;
            Min = source.Min;
            Max = source.Max;
            Unit = source.Unit;
            Value = source.Value;
        }

        public override bool ValueEquals(Parameter other)
        {
            return other is Parameter<T> parameter && value.Equals(parameter.value);
        }
    }
}
