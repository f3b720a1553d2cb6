// Stand-in for the host's FeatureGenerics library: texts and the interfaces that a feature plug-in implements.
using System.Collections.Generic;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;

namespace FeatureGenerics
{
    public static class FeatureGenericStrings
    {
        public static string DataHandler_Error_FeatureDataIsInvalid => "The data of feature {0} is not valid.";
        public static string DataHandler_Error_LoadedDataIsNotValid => "The loaded data of feature {0} is not valid.";
        public static string DataHandler_Error_WhileLoadingFeatureValues => "Error while loading the values of feature {0}.";
        public static string Script_FeatureValueNotWithinRange => "{0}: value not within range ({1}).";
        public static string Validator_ViewModelIsNull => "The view model is null.";
        public static string Validator_ViewModelTypeIncorrect => "The view model of feature {0} has the wrong type.";
        public static string ViewModel_Percentage => "%";
        public static string ViewModel_Seconds => "s";
    }
}

namespace FeatureGenerics.Interfaces
{
    /// <summary>
    /// A feature plug-in, as the host loads it.
    /// </summary>
    public interface IFeaturePlugin
    {
        string FeatureId { get; }

        FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, Utility.IFeatures featureSet, PrivilegesData privilegesData = null);

        FeatureScript GetScript(string scriptId, CommLayer.ICommunicationManager commManager, object specialParametersObject = null);

        FeatureViewModel GetViewModel(int featureVersion, string featureId, string readableName, object specialParametersObject = null);

        void InitializeViewModel(DeviceLayerInterface.IDeviceProperties properties, FeatureViewModel viewModel, NetworkLayout.NetworkNode readNode = null);
    }

    /// <summary>
    /// Turns a view model into feature data (to save) and back (when loaded).
    /// </summary>
    public interface IFileDataHandler
    {
        bool IsDataValidForSaving();

        FeatureData GetFeatureData(bool allowSaving);

        FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);
    }

    /// <summary>
    /// Converts feature data between feature versions.
    /// </summary>
    public interface IFeatureConversion
    {
        bool ConversionPossible(FeatureData data, int targetVersion);

        void ConvertData(FeatureData data, int targetVersion, List<string> warnings);
    }
}
