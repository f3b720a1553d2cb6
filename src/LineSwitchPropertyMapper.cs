/*
 * Copies device-reported line switch options onto a line switch view model. The public overload
 * rejects a null model or one of another type. It then narrows the properties with an as cast and
 * passes both to the private overload. That overload first applies a feature-version rule to the
 * fade flag. It then copies each nullable device value that is present and leaves the model's
 * existing values in place for absent ones.
 */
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

        // When properties do not implement IPropertiesLineSwitch, the as cast yields null, so only
        // the version rule in the private overload takes effect.
        ApplyProperties(properties as IPropertiesLineSwitch, lineSwitch);
    }

    private static void ApplyProperties(IPropertiesLineSwitch properties, LineSwitchViewModelData model)
    {
        // This runs before the null check, so it applies even without properties; a present
        // LineSwitchShowFadeOptions value below can still set fade values back to true.
        if (model.FeatureVersion > ConstantTable.Get(0))
        {
            model.HasFadeValues = false;
        }

        if (properties == null)
        {
            return;
        }

        if (properties.LineSwitchHasEnabled.HasValue)
        {
            model.HasEnabled = properties.LineSwitchHasEnabled.Value;
        }

        if (properties.LineSwitchNote1HighVoltageMaxValue.HasValue)
        {
            model.Note1HighVoltageMaxValue = properties.LineSwitchNote1HighVoltageMaxValue.Value;
        }

        if (properties.LineSwitchShowNote2.HasValue)
        {
            model.ShowNote2 = properties.LineSwitchShowNote2.Value;
        }

        if (properties.LineSwitchShowFadeOptions.HasValue)
        {
            model.HasFadeValues = properties.LineSwitchShowFadeOptions.Value;
        }

        // Models at or above this version default to having a second level, which a present
        // LineSwitchHasLevelTwo value may override; older models keep whatever HasSecondEnabled
        // already held.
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
