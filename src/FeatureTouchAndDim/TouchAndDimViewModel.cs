/*
 * A sealed touch-and-dim view model that hooks its event handlers on construction and detaches
 * them while Copy loads another model's state.
 */
namespace FeatureTouchAndDim
{
    public sealed class TouchAndDimViewModel : TouchAndDimViewModelData
    {
        public TouchAndDimViewModel(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            SubscribeEvents();
        }

        public override void Copy(FeatureGenerics.ViewModel.FeatureViewModel model)
        {
            UnsubscribeEvents();
            base.Copy(model);
            SubscribeEvents();
            // Raised once the handlers are attached again.
            InvokeViewModelChanged(false);
        }
    }
}
