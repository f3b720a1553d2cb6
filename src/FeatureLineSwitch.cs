using FeatureGenerics.Scripts;

namespace FeatureLineSwitch
{
    /// <summary>
    /// RalteFen "Line Switch" Feature Plug-in
    /// </summary>
    public partial class FeatureLineSwitch : FeatureGenerics.Interfaces.IFeaturePlugin
    {
        #region IFeaturePlugin members

        /// <summary>
        /// Get FeatureId
        /// </summary>
        public string FeatureId
        {
            get { return Utility.FeatureSet.LineSwitch.FeatureId; }
        }

        /// <summary>
        /// Get the Data Handler associated with a given FeatureViewModel.
        /// </summary>
        /// <returns>The DataHandler requested</returns>
        public FeatureGenerics.DataHandler.FeatureDataHandlerBase GetDataHandler(FeatureGenerics.ViewModel.FeatureViewModel viewModel, Utility.IFeatures featureSet, FeatureGenerics.DataHandler.PrivilegesData privilegesData=null)
        {
            // If the view model is not a LineSwitchViewModel, the as cast yields null, and null is
            // what gets passed on.
            return new LineSwitchViewModelIO(viewModel as LineSwitchViewModel);
        }

        /// <summary>
        /// Get a script for this feature.
        /// </summary>
        /// <param name="commManager">The interface to use for communications</param>
        /// <returns>The requested script</returns>
        public FeatureGenerics.Scripts.FeatureScript GetScript(string scriptId, CommLayer.ICommunicationManager commManager, object specialParametersObject=null)
        {
            // Each matching id creates a new script bound to the given manager.
            // specialParametersObject is ignored, and an unknown id returns null.
            if (scriptId == FeatureScript.ScriptId_ReadValues2)
            {
                return new LineSwitchFeature(commManager);
            }
            else if (scriptId == FeatureScript.ScriptId_WriteValues2)
            {
                return new LineSwitchController(commManager);
            }
            else if (scriptId == FeatureScript.ScriptId_TimeSetup2)
            {
                return new FadeFeature(commManager);
            }
            else if (scriptId == FeatureScript.ScriptId_TimeCheck2)
            {
                return new ExtendedLineSwitchFeature(commManager);
            }
            else if (scriptId == FeatureScript.ScriptId_Fade)
            {
                return new MemoryNodeConfigurator(commManager);
            }
            return null;
        }

        /// <summary>
        /// Create a new instance of a FeatureViewModel for this Feature.
        /// </summary>
        /// <param name="featureVersion">The version of the requested ViewModel</param>
        /// <param name="featureId">The ID needed to create the ViewModel</param>
        /// <param name="readableName">The readable name of this ViewModel</param>
        /// <returns>A new instance of a FeatureViewModel</returns>
        public FeatureGenerics.ViewModel.FeatureViewModel GetViewModel(int featureVersion, string featureId, string readableName, object specialParametersObject = null)
        {
            // The featureId and readableName arguments are ignored. The feature set's id and short
            // name are always used, and only featureVersion is passed through.
            return new LineSwitchViewModel(Utility.FeatureSet.LineSwitch.FeatureId, Utility.FeatureSet.LineSwitch.ShortName, featureVersion);
        }

        /// <summary>
        /// Create and initialize a FeatureViewModel for this Feature.
        /// </summary>
        /// <param name="properties">The data for which we are creating the view model</param>
        /// <param name="viewModel">The view model to initialize</param>
        /// <param name="readNode">optional set for existing view model</param>
        public void InitializeViewModel(
            DeviceLayerInterface.IDeviceProperties properties,
            FeatureGenerics.ViewModel.FeatureViewModel viewModel,
            NetworkLayout.NetworkNode readNode = null)
        {
            // readNode is ignored, so the view model is set from the device properties alone.
            LineSwitchPropertyMapper.ApplyProperties(properties, viewModel);
        }

        #endregion
    }
}
