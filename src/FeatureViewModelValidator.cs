/*
 * Checks that a view model is a touch-and-dim model, throwing ArgumentException for null and
 * InvalidCastException for other types. It then sets the model's capability flags from the feature
 * version.
 */
using System;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using DeviceLayerInterface;
using FeatureTouchAndDim;

internal static class FeatureViewModelValidator
{
    internal static void ApplyViewModel(IDeviceProperties properties, FeatureViewModel model)
    {
        if (model == null)
        {
            throw new ArgumentException(FeatureGenerics.FeatureGenericStrings.Validator_ViewModelIsNull);
        }

        TouchAndDimViewModelData touchAndDimModel = model as TouchAndDimViewModelData;
        if (touchAndDimModel == null)
        {
            throw new InvalidCastException(string.Format(FeatureGenerics.FeatureGenericStrings.Validator_ViewModelTypeIncorrect, model.FeatureId));
        }

        ApplyViewModel(touchAndDimModel);
    }

    static void ApplyViewModel(TouchAndDimViewModelData model)
    {
        // Version 1 leaves HasIgnoreToggleLimits untouched and clears HasEnabled. Version 2 sets
        // the first and clears the second. Version 3 only sets the first.
        if (model.FeatureVersion >= 2)
        {
            model.HasIgnoreToggleLimits = true;
        }
        if (model.FeatureVersion < 3)
        {
            model.HasEnabled = false;
        }
    }
}
