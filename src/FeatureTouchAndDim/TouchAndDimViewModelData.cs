/*
 * Holds the touch-and-dim settings as three typed parameters in the inherited Parameters
 * dictionary, keyed by names looked up at run time. The public constructor builds the dictionary
 * and sets defaults: brown-out level 0 within 0 to RangeMax, last known level on, and toggle
 * limits not ignored. Clone goes through a private constructor that builds a fresh dictionary and
 * fills it from the source. Comparison and Copy defer to the base class, adding a type check and a
 * change notification.
 */
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using System.Collections.Generic;

namespace FeatureTouchAndDim
{
    public class TouchAndDimViewModelData : FeatureViewModel
    {
        public TouchAndDimViewModelData(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            // This must run first, because the casts below index entries that this call creates.
            InitializeParameterDictionary();

            ((Parameter<int>)Parameters[ParameterNames.BrownOutLevelParameter]).Min = 0;
            ((Parameter<int>)Parameters[ParameterNames.BrownOutLevelParameter]).Max = FeatureConfigurationValues.TouchAndDim.RangeMax;
            ((Parameter<int>)Parameters[ParameterNames.BrownOutLevelParameter]).Value = 0;
            ((Parameter<bool>)Parameters[ParameterNames.UseLastKnownLevelParameter]).Value = true;
            ((Parameter<bool>)Parameters[ParameterNames.IgnoreToggleLimitsParameter]).Value = false;
        }

        private TouchAndDimViewModelData(TouchAndDimViewModelData model)
            : base(model.FeatureId, model.ReadableName, model.FeatureVersion, model.FeatureIdExtension)
        {
            InitializeParameterDictionary();
            // Calls the base Copy directly, so cloning raises no change notification.
            base.Copy(model);
        }

        /// <summary>
        /// False until set; FeatureViewModelValidator sets it for feature version 2 and above.
        /// </summary>
        public bool HasIgnoreToggleLimits { get; set; }

        public Parameter<int> BrownOutLevel
        {
            // The cast throws InvalidCastException if the entry under this key is not a
            // Parameter<int>.
            get { return (Parameter<int>)Parameters[ParameterNames.BrownOutLevelParameter]; }
        }

        public Parameter<bool> UseLastKnownLevel
        {
            get { return (Parameter<bool>)Parameters[ParameterNames.UseLastKnownLevelParameter]; }
        }

        public Parameter<bool> IgnoreToggleLimits
        {
            get { return (Parameter<bool>)Parameters[ParameterNames.IgnoreToggleLimitsParameter]; }
        }

        public override object Clone()
        {
            return new TouchAndDimViewModelData(this);
        }

        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            TouchAndDimViewModelData model = other as TouchAndDimViewModelData;

            // A null or differently typed model compares unequal without checking any parameter.
            if (model == null)
            {
                return false;
            }

            return base.EqualsWithParams(model, compareEnable, compareConfiguration);
        }

        public override void Copy(FeatureViewModel model)
        {
            base.Copy(model);
            InvokeViewModelChanged(false);
        }

        /// <summary>
        /// Sealing it means no subclass override can run from these constructors.
        /// </summary>
        public sealed override void InitializeParameterDictionary()
        {
            Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>
            {
                { ParameterNames.BrownOutLevelParameter, new Parameter<int>(ParameterNames.BrownOutLevelParameter, Strings.BrownOutLevelText) { Unit = FeatureGenericStrings.ViewModel_Percentage } },
                { ParameterNames.UseLastKnownLevelParameter, new Parameter<bool>(ParameterNames.UseLastKnownLevelParameter, Strings.UseLastKnownLevelText) },
                { ParameterNames.IgnoreToggleLimitsParameter, new Parameter<bool>(ParameterNames.IgnoreToggleLimitsParameter, Strings.IgnoreToggleLimitsText) }
            };

            Parameters = parameters;
        }

        private static class ParameterNames
        {
            /// <summary>
            /// Each access repeats the lookup, so the dictionary keys and later indexing depend on
            /// it returning the same string every time.
            /// </summary>
            public static string BrownOutLevelParameter
            {
                get { return StringLookup.GetString(20637); }
            }
            public static string UseLastKnownLevelParameter
            {
                get { return StringLookup.GetString(20627); }
            }
            public static string IgnoreToggleLimitsParameter
            {
                get { return StringLookup.GetString(20610); }
            }
        }
    }
}
