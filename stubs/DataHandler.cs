// Stand-in for the host's FeatureGenerics.DataHandler: feature data and the base of a feature's data handler.
using System;
using System.Collections.Generic;
using System.Data;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;

namespace FeatureGenerics.DataHandler
{
    /// <summary>
    /// One item of feature data: a named table.
    /// </summary>
    public class FeatureItemData
    {
        public string ItemName { get; set; }

        public DataTable FeatureData { get; set; }
    }

    /// <summary>
    /// The data of one feature, as it is saved to and loaded from a file.
    /// </summary>
    public class FeatureData
    {
        public FeatureData(string featureId, int? featureIdExtension, int featureVersion)
        {
            FeatureId = featureId;
            FeatureVersion = featureVersion;
        }

        public string FeatureId { get; }

        public int FeatureVersion { get; set; }

        public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
    }

    /// <summary>
    /// What the user may do with a feature.
    /// </summary>
    public class PrivilegesData
    {
    }

    /// <summary>
    /// Reads and writes a feature through its script; reads fill the TempModel.
    /// </summary>
    public abstract class FeatureDataHandlerBase
    {
        private FeatureScript _script;

        protected FeatureDataHandlerBase(FeatureViewModel model, Utility.IFeatures featureSet)
        {
            Model = model;
            TempModel = (FeatureViewModel)model.Clone();
            FeatureId = featureSet.FeatureId;
        }

        /// <summary>
        /// Raised with a message the host shows, and the exception behind it if any.
        /// </summary>
        public event Action<string, Exception> ErrorMessage;

        public FeatureViewModel Model { get; }

        public FeatureViewModel TempModel { get; }

        public string FeatureId { get; }

        public NetworkNode ReadNode { get; set; }

        public NetworkNode WriteNode { get; set; }

        public FeatureScript Script
        {
            get { return _script; }
            set
            {
                _script = value;
                _script.FeatureDataReceived += HandleFeatureDataReceived;
            }
        }

        public abstract void ReadConfiguration();

        public abstract void ReadEnabled();

        public abstract void WriteConfiguration();

        public abstract void WriteEnabled();

        public abstract void HandleFeatureDataReceived(string featureName);

        protected void ExecuteReadWriteFunction(Action action, string featureName)
        {
            try
            {
                action();
                if (Script.ActionFailed)
                {
                    InvokeErrorMessage(featureName + ": the device did not carry out the request.", null);
                }
            }
            catch (Exception exception)
            {
                InvokeErrorMessage(exception.Message, exception);
            }
        }

        protected void InvokeErrorMessage(string message, Exception exception)
        {
            ErrorMessage?.Invoke(message, exception);
        }
    }
}
