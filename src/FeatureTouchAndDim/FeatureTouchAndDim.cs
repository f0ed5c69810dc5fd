/*
 * Serves the touch-and-dim feature to the host as a plugin. It picks a script object by comparing
 * the requested id against strings from StringLookup, and builds the matching view model. Device
 * properties are applied to that view model through FeatureViewModelValidator, and the view model
 * is then wrapped in a data handler.
 */
using System.CodeDom.Compiler;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Resources;

using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface;
using NetworkLayout;
using FeatureGenerics;
using FeatureGenerics.Interfaces;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using FeatureGenerics.Scripts;
using Utility;

namespace FeatureTouchAndDim
{
	public class FeatureTouchAndDim : IFeaturePlugin
    {
        #region IFeaturePlugin Members

        public string FeatureId
        {
            get { return FeatureSet.TouchAndDim.FeatureId; } 
        }

        /// <summary>
        /// The id is checked against three looked-up strings in turn, and the first match decides
        /// which script receives the communication manager.
        /// </summary>
        public FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null)
        {
            if (scriptId == StringLookup.GetString(20867))
                return new BrownOutLevelFeature(commManager);
            else if (scriptId == StringLookup.GetString(20911))
                return new IgnoreToggleLimitsFeature(commManager);
            else if (scriptId == StringLookup.GetString(20955))
                return new EnabledFeature(commManager);
            // An id that matches none of the three strings ends here, so callers must handle a
            // null script.
            return null;
        }

        public FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, object specialParametersObject = null)
        {
            // The id and short name always come from FeatureSet.TouchAndDim; only featureVersion
            // is passed through from the caller.
            return new TouchAndDimViewModel(FeatureSet.TouchAndDim.FeatureId, FeatureSet.TouchAndDim.ShortName, featureVersion);
        }

        public void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null)
        {
            FeatureViewModelValidator.ApplyViewModel(properties, viewModel);
        }

        public FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null, PrivilegesData privilegesData = null)
        {
            // Because of the `as` cast, a view model of another type reaches the handler as null
            // instead of throwing here.
            return new TouchAndDimDataHandler(viewModel as TouchAndDimViewModel);
        }

        #endregion

    }

}
