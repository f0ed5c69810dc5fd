// Stand-in for the host framework's generic feature texts, configuration values and plug-in
// interfaces.
using System.Collections.Generic;
using System.Globalization;
using CommLayer;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;

namespace FeatureGenerics
{
    /// <summary>
    /// The message formats and units the framework gives to its features.
    /// </summary>
    public static class FeatureGenericStrings
    {
        public const string Validator_ViewModelIsNull = "The view model is null.";
        public const string Validator_ViewModelTypeIncorrect = "The view model of feature {0} has the wrong type.";
        public const string DataHandler_Error_FeatureDataIsInvalid = "The data of feature {0} is invalid and cannot be saved.";
        public const string DataHandler_Error_WhileLoadingFeatureValues = "The values of feature {0} could not be loaded.";
        public const string DataHandler_Error_LoadedDataIsNotValid = "The loaded data of feature {0} is not valid.";
        public const string Script_FeatureValueNotWithinRange = "{0} is not within 0 to {1}.";
        public const string ViewModel_Percentage = "%";
    }

    /// <summary>
    /// The limits the host sets for feature parameters.
    /// </summary>
    public static class FeatureConfigurationValues
    {
        public static class TouchAndDim
        {
            /// <summary>
            /// The highest fixed brown-out level; 4 stands for the last known level.
            /// </summary>
            public const int RangeMax = 3;
        }
    }
}

namespace FeatureGenerics.Localization
{
    /// <summary>
    /// The host's language: the culture its texts are shown in.
    /// </summary>
    public static class Language
    {
        public static CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
    }
}

namespace FeatureGenerics.Interfaces
{
    /// <summary>
    /// What the host loads a feature plug-in through.
    /// </summary>
    public interface IFeaturePlugin
    {
        string FeatureId { get; }

        FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null);

        FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, object specialParametersObject = null);

        void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null);

        FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null, PrivilegesData privilegesData = null);
    }

    /// <summary>
    /// Converts feature data of an older version.
    /// </summary>
    public interface IFeatureConversion
    {
        bool ConversionPossible(FeatureData data, int targetVersion);

        void ConvertData(FeatureData data, int targetVersion, List<string> warnings);
    }

    /// <summary>
    /// Saves a feature's settings to a file and loads them from it.
    /// </summary>
    public interface IFileDataHandler
    {
        bool IsDataValidForSaving();

        FeatureData GetFeatureData(bool allowSaving);

        FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);
    }
}
