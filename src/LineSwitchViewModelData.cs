/*
 * Holds the editable state of a line switch feature: nine typed parameters stored in the base
 * class's Parameters dictionary under fixed string keys, plus four plain flags that control which
 * options are offered. Each constructor builds the dictionary first and then reaches the
 * parameters through typed properties that look them up by key. Clone, Copy and the two equality
 * methods handle the flags directly and leave the parameters to base class helpers.
 */
using System;

namespace FeatureLineSwitch
{
    using System.Collections.Generic;
    using FeatureGenerics;
    using FeatureGenerics.ViewModel;

    public class LineSwitchViewModelData : FeatureViewModel
    {
        public LineSwitchViewModelData(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            // This must come first, because every parameter property used below looks up its entry
            // in Parameters, which holds no keys until this call.
            this.InitializeParameterDictionary();
            this._enabled = true;
            this.Note1HighVoltageMaxValue = ConstantTable.Get(30);
            this.ShowNote2 = true;

            // Each int parameter gets its Max and Min before its Value; every range starts at
            // zero, and the upper limits and starting values come from ConstantTable.
            this.HighVoltageLevel.Max = ConstantTable.Get(5);
            this.HighVoltageLevel.Min = 0;
            this.HighVoltageLevel.Value = ConstantTable.Get(31);

            this.LowVoltageLevel.Max = ConstantTable.Get(5);
            this.LowVoltageLevel.Min = 0;
            this.LowVoltageLevel.Value = ConstantTable.Get(5);

            this.MinDimLevel.Max = ConstantTable.Get(5);
            this.MinDimLevel.Min = 0;
            this.MinDimLevel.Value = 0;

            this.FadeOnTime.Max = ConstantTable.Get(19);
            this.FadeOnTime.Min = 0;
            this.FadeOnTime.Value = 0;

            this.FadeOffTime.Max = ConstantTable.Get(19);
            this.FadeOffTime.Min = 0;
            this.FadeOffTime.Value = 0;

            this.SwitchOffDelayTime.Max = ConstantTable.Get(20);
            this.SwitchOffDelayTime.Min = 0;
            this.SwitchOffDelayTime.Value = 0;

            // LevelTwoEnabled is a bool parameter, so it receives only a value and no range.
            this.LevelTwoEnabled.Value = false;

            this.LevelTwoSwitchOffDelayTime.Max = ConstantTable.Get(32);
            this.LevelTwoSwitchOffDelayTime.Min = 0;
            this.LevelTwoSwitchOffDelayTime.Value = 0;

            this.LevelTwo.Max = ConstantTable.Get(33);
            this.LevelTwo.Min = 0;
            this.LevelTwo.Value = 0;
        }

        /// <summary>
        /// Each key is used both as the dictionary key and as the name passed to its Parameter, so
        /// a key must match exactly between InitializeParameterDictionary, the typed properties and
        /// the exclusion list in EqualsViewModelFromDevice.
        /// </summary>
        private static class FeatureParameterNames
        {
            public static string LowVoltageLevelKey => "VoltageLevelLow (5%)";

            public static string HighVoltageLevelKey => "VoltageLevelHigh (95%)";

            public static string MinDimLevelKey => "VoltageLevelMinDim (2%)";

            public static string FadeOnTimeKey => "FadeOnTime";

            public static string FadeOffTimeKey => "FadeOffTime (s)";

            public static string SwitchOffDelayTimeKey => "SwitchOffDelaySeconds";

            public static string LevelTwoSwitchOffDelayTimeKey => "LevelTwoSwitchOffDelaySeconds (Level 1)";

            public static string LevelTwoKey => "LevelTwoLower";

            public static string LevelTwoEnabledKey => "LevelTwoEnabled";
        }

        /// <summary>
        /// Backs Clone. It builds a fresh dictionary and copies the four flags. It then calls the
        /// base Copy rather than this class's override, so cloning raises no view-model change
        /// notification.
        /// </summary>
        private LineSwitchViewModelData(LineSwitchViewModelData model)
            : base(model.FeatureId, model.ReadableName, model.FeatureVersion, model.FeatureIdExtension)
        {
            this.InitializeParameterDictionary();
            this.Note1HighVoltageMaxValue = model.Note1HighVoltageMaxValue;
            this.ShowNote2 = model.ShowNote2;
            this.HasFadeValues = model.HasFadeValues;
            this.HasSecondEnabled = model.HasSecondEnabled;
            base.Copy(model);
        }

        /// <summary>
        /// Each accessor casts the stored entry, so a key missing from Parameters throws
        /// KeyNotFoundException and an entry of the other generic type throws InvalidCastException.
        /// </summary>
        public FeatureGenerics.ViewModel.Parameter<int> HighVoltageLevel => (FeatureGenerics.ViewModel.Parameter<int>)this.Parameters[FeatureParameterNames.HighVoltageLevelKey];

        public FeatureGenerics.ViewModel.Parameter<int> LowVoltageLevel => (FeatureGenerics.ViewModel.Parameter<int>)this.Parameters[FeatureParameterNames.LowVoltageLevelKey];

        public FeatureGenerics.ViewModel.Parameter<int> MinDimLevel => (FeatureGenerics.ViewModel.Parameter<int>)this.Parameters[FeatureParameterNames.MinDimLevelKey];

        public FeatureGenerics.ViewModel.Parameter<int> FadeOnTime => (FeatureGenerics.ViewModel.Parameter<int>)this.Parameters[FeatureParameterNames.FadeOnTimeKey];

        public FeatureGenerics.ViewModel.Parameter<int> FadeOffTime => (FeatureGenerics.ViewModel.Parameter<int>)this.Parameters[FeatureParameterNames.FadeOffTimeKey];

        public FeatureGenerics.ViewModel.Parameter<int> SwitchOffDelayTime => (FeatureGenerics.ViewModel.Parameter<int>)this.Parameters[FeatureParameterNames.SwitchOffDelayTimeKey];

        public FeatureGenerics.ViewModel.Parameter<int> LevelTwoSwitchOffDelayTime => (FeatureGenerics.ViewModel.Parameter<int>)this.Parameters[FeatureParameterNames.LevelTwoSwitchOffDelayTimeKey];

        public FeatureGenerics.ViewModel.Parameter<int> LevelTwo => (FeatureGenerics.ViewModel.Parameter<int>)this.Parameters[FeatureParameterNames.LevelTwoKey];

        public FeatureGenerics.ViewModel.Parameter<bool> LevelTwoEnabled => (FeatureGenerics.ViewModel.Parameter<bool>)this.Parameters[FeatureParameterNames.LevelTwoEnabledKey];

        /// <summary>
        /// These flags are set from device properties by LineSwitchPropertyMapper; they are not in
        /// Parameters, so Copy, the copy constructor and ExtendedEquals must carry them across by
        /// hand.
        /// </summary>
        public bool HasFadeValues { get; set; }

        public bool HasSecondEnabled { get; set; }

        public bool ShowNote2 { get; set; }

        public int Note1HighVoltageMaxValue { get; set; }

        /// <summary>
        /// The copy keeps the source's feature id, readable name, version and id extension, because
        /// the private constructor passes them to the base constructor.
        /// </summary>
        public override object Clone()
        {
            return new LineSwitchViewModelData(this);
        }

        /// <summary>
        /// Checks whether this model matches one read from a device. HasEnabled and FeatureVersion
        /// must always agree, FeatureEnabled is compared only when compareEnable is set, and
        /// parameters only when compareConfiguration is set. A model of any other type gives false.
        /// </summary>
        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            if (other is LineSwitchViewModelData otherLineSwitch)
            {
                var equals = this.HasEnabled == otherLineSwitch.HasEnabled && this.FeatureVersion == otherLineSwitch.FeatureVersion;

                if (compareEnable)
                {
                    equals &= this.FeatureEnabled == otherLineSwitch.FeatureEnabled;
                }

                if (compareConfiguration)
                {
                    // MinDimLevel is left out, so two models that differ only in its value, for
                    // example 0 and 3, still compare equal here.
                    equals &= this.ParametersAreEqualExcept(new List<string> { FeatureParameterNames.MinDimLevelKey }, otherLineSwitch);
                }

                return equals;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies another line switch model into this one: the flags first, then the parameters
        /// through the base class, and only then the change notification, so listeners see the
        /// finished state. A model of any other type throws ArgumentException.
        /// </summary>
        public override void Copy(FeatureViewModel model)
        {
            if (model is LineSwitchViewModelData lineSwitchModel)
            {
                this.Note1HighVoltageMaxValue = lineSwitchModel.Note1HighVoltageMaxValue; // bug 101371: Ensure this is copied, before the dependent parameters are modified
                this.HasSecondEnabled = lineSwitchModel.HasSecondEnabled;
                this.ShowNote2 = lineSwitchModel.ShowNote2;
                this.HasFadeValues = lineSwitchModel.HasFadeValues;
                base.Copy(model);
                this.InvokeViewModelChanged(false);
            }
            else
            {
                throw new ArgumentException("The model is not a LineSwitchViewModelData.");
            }
        }

        #region extended equal method

        /// <summary>
        /// Compares only ShowNote2, Note1HighVoltageMaxValue and HasFadeValues. Parameters and
        /// HasSecondEnabled take no part, and a model of another type never counts as equal.
        /// </summary>
        public override bool ExtendedEquals(FeatureViewModel other)
        {
            if (other is LineSwitchViewModelData lineSwitchOther)
            {
                if (this.ShowNote2 != lineSwitchOther.ShowNote2)
                {
                    return false;
                }

                if (this.Note1HighVoltageMaxValue != lineSwitchOther.Note1HighVoltageMaxValue)
                {
                    return false;
                }

                if (this.HasFadeValues != lineSwitchOther.HasFadeValues)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Replaces the whole dictionary with nine fresh entries and discards any earlier values,
        /// so callers must set ranges and values afterwards, as both constructors do. Time
        /// parameters carry a seconds unit and level parameters a percentage unit, while
        /// LevelTwoEnabled has none. A repeated key would make the initializer's Add throw
        /// ArgumentException.
        /// </summary>
        public sealed override void InitializeParameterDictionary()
        {
            this.Parameters = new Dictionary<string, Parameter>
            {
                { FeatureParameterNames.LevelTwoEnabledKey, new Parameter<bool>(FeatureParameterNames.LevelTwoEnabledKey, string.Empty) },
                { FeatureParameterNames.SwitchOffDelayTimeKey, new Parameter<int>(FeatureParameterNames.SwitchOffDelayTimeKey, string.Empty) { Unit = FeatureGenericStrings.ViewModel_Seconds } },
                { FeatureParameterNames.FadeOffTimeKey, new Parameter<int>(FeatureParameterNames.FadeOffTimeKey, string.Empty) { Unit = FeatureGenericStrings.ViewModel_Seconds } },
                { FeatureParameterNames.FadeOnTimeKey, new Parameter<int>(FeatureParameterNames.FadeOnTimeKey, string.Empty) { Unit = FeatureGenericStrings.ViewModel_Seconds } },
                { FeatureParameterNames.MinDimLevelKey, new Parameter<int>(FeatureParameterNames.MinDimLevelKey, string.Empty) { Unit = FeatureGenericStrings.ViewModel_Percentage } },
                { FeatureParameterNames.LowVoltageLevelKey, new Parameter<int>(FeatureParameterNames.LowVoltageLevelKey, string.Empty) { Unit = FeatureGenericStrings.ViewModel_Percentage } },
                { FeatureParameterNames.HighVoltageLevelKey, new Parameter<int>(FeatureParameterNames.HighVoltageLevelKey, string.Empty) { Unit = FeatureGenericStrings.ViewModel_Percentage } },
                { FeatureParameterNames.LevelTwoSwitchOffDelayTimeKey, new Parameter<int>(FeatureParameterNames.LevelTwoSwitchOffDelayTimeKey, string.Empty) { Unit = FeatureGenericStrings.ViewModel_Seconds } },
                { FeatureParameterNames.LevelTwoKey, new Parameter<int>(FeatureParameterNames.LevelTwoKey, string.Empty) { Unit = FeatureGenericStrings.ViewModel_Percentage } }
            };
        }
    }
}
