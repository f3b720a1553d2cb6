using System;
using DeviceLayerInterface;
using DeviceLayerInterface.FeatureProperties;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using FeatureLineSwitch;

internal static class LineSwitchPropertyMapper
{
    internal static void ApplyProperties(IDeviceProperties properties, FeatureViewModel model)
    {
        if (model == null)
        {
            throw new ArgumentException(FeatureGenericStrings.Validator_ViewModelIsNull);
        }

        if (model is LineSwitchViewModelData lineSwitch == false)
        {
            throw new InvalidCastException(string.Format(FeatureGenericStrings.Validator_ViewModelTypeIncorrect, model.FeatureId));
        }

        ApplyProperties(properties as IPropertiesLineSwitch, lineSwitch);
    }

    private static void ApplyProperties(IPropertiesLineSwitch properties, LineSwitchViewModelData model)
    {
        int modelFeatureVersion = model.FeatureVersion;

        if (modelFeatureVersion > ConstantTable.Get(0))
        {
            model.HasFadeValues = false;
        }

        var lineSwitch = properties;

        if (lineSwitch == null)
        {
            return;
        }

        if (lineSwitch.LineSwitchHasEnabled.HasValue)
        {
            model.HasEnabled = lineSwitch.LineSwitchHasEnabled.Value;
        }

        if (lineSwitch.LineSwitchNote1HighVoltageMaxValue.HasValue)
        {
            model.Note1HighVoltageMaxValue = lineSwitch.LineSwitchNote1HighVoltageMaxValue.Value;
        }

        if (lineSwitch.LineSwitchShowNote2.HasValue)
        {
            model.ShowNote2 = lineSwitch.LineSwitchShowNote2.Value;
        }

        if (lineSwitch.LineSwitchShowFadeOptions.HasValue)
        {
            model.HasFadeValues = lineSwitch.LineSwitchShowFadeOptions.Value;
        }

        if (model.FeatureVersion >= ConstantTable.Get(1))
        {
            model.HasSecondEnabled = true;

            if (properties.LineSwitchHasLevelTwo.HasValue)
            {
                model.HasSecondEnabled = properties.LineSwitchHasLevelTwo.Value;
            }
        }
    }
}
