using FeatureGenerics.ViewModel;
using Utility;

namespace FeatureLineSwitch
{
    /// <summary>
    /// ViewModel for Line Switch, exposes required values for bindings.
    /// </summary>
    public sealed class LineSwitchViewModel : LineSwitchViewModelData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="readableName"></param>
        /// <param name="featureVersion"></param>
        /// <param name="featureIdExtension"></param>
        public LineSwitchViewModel(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension) 
        {
            SubscribeEvents();
        }

        /// <summary>
        /// Copy the values from the model
        /// </summary>
        /// <param name="model"></param>
        public override void Copy(FeatureViewModel model)
        {
            // Handlers stay detached while base.Copy writes the values, so the copy does not
            // trigger them.
            UnsubscribeEvents();

            base.Copy(model);

            // Reattach handlers only after the copy is complete.
            SubscribeEvents();

            // Raise one change notification after the whole copy rather than one per copied value.
            InvokeViewModelChanged(false);
        }
    }
}
