// Stand-in for the host framework's feature data and the base of every feature data handler.
using System;
using System.Collections.Generic;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

namespace FeatureGenerics.DataHandler
{
    /// <summary>
    /// A feature's settings as saved in a file: items by name.
    /// </summary>
    public class FeatureData
    {
        public FeatureData(string featureId, int? featureIdExtension, int featureVersion)
        {
            FeatureId = featureId;
            FeatureIdExtension = featureIdExtension;
            FeatureVersion = featureVersion;
        }

        public string FeatureId { get; }

        public int? FeatureIdExtension { get; }

        public int FeatureVersion { get; set; }

        public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
    }

    /// <summary>
    /// One saved item; FeatureData holds its table.
    /// </summary>
    public class FeatureItemData
    {
        public string ItemName { get; set; }

        public object FeatureData { get; set; }
    }

    /// <summary>
    /// Binds a feature's view model to its script and nodes. The host sets Script, ReadNode and
    /// WriteNode, and shows what ErrorMessage raises.
    /// </summary>
    public abstract class FeatureDataHandlerBase
    {
        private FeatureViewModel tempModel;

        protected FeatureDataHandlerBase(FeatureViewModel viewModel, FeatureDescriptor descriptor)
        {
            Model = viewModel;
            FeatureId = descriptor.FeatureId;
        }

        public event EventHandler<string> ErrorMessage;

        public FeatureViewModel Model { get; }

        /// <summary>
        /// A clone of the model that reads from a node fill.
        /// </summary>
        public FeatureViewModel TempModel
        {
            get { return tempModel ??= (FeatureViewModel)Model.Clone(); }
        }

        public string FeatureId { get; }

        public FeatureScript Script { get; set; }

        public NetworkNode ReadNode { get; set; }

        public NetworkNode WriteNode { get; set; }

        public abstract void ReadEnabled();

        public abstract void ReadConfiguration();

        public abstract void WriteEnabled();

        public abstract void WriteConfiguration();

        /// <summary>
        /// Called for each item the script has read.
        /// </summary>
        public abstract void HandleFeatureDataReceived(string featureName);

        protected void InvokeErrorMessage(string text)
        {
            ErrorMessage?.Invoke(this, text);
        }

        /// <summary>
        /// True when the data is already in the format of that version.
        /// </summary>
        protected bool IsDataValidForUpload(FeatureData data, int featureVersion)
        {
            return data.FeatureVersion == featureVersion;
        }

        /// <summary>
        /// Runs the action and the script work it queues. An exception from either becomes an
        /// error message.
        /// </summary>
        protected void ExecuteReadWriteFunction(Action action, string itemName)
        {
            try
            {
                action();
                Script.RunQueuedActions(HandleFeatureDataReceived);
            }
            catch (Exception exception)
            {
                InvokeErrorMessage(exception.Message);
            }
        }
    }
}
