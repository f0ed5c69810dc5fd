// Stand-in for the host framework's feature descriptors.
namespace Utility
{
    /// <summary>
    /// What identifies a feature to the host.
    /// </summary>
    public class FeatureDescriptor
    {
        public string FeatureId { get; init; }

        public string ShortName { get; init; }
    }

    /// <summary>
    /// The touch and dim feature with the names of its items.
    /// </summary>
    public class TouchAndDimDescriptor : FeatureDescriptor
    {
        public string BrownOutLevel { get; init; }

        public string IgnoreToggleLimits { get; init; }

        public string Enabled { get; init; }
    }

    /// <summary>
    /// The descriptors of the features the host knows.
    /// </summary>
    public static class FeatureSet
    {
        public static readonly TouchAndDimDescriptor TouchAndDim = new TouchAndDimDescriptor
        {
            FeatureId = "TouchAndDim",
            ShortName = "Touch and dim",
            BrownOutLevel = "BrownOutLevel",
            IgnoreToggleLimits = "IgnoreToggleLimits",
            Enabled = "Enabled",
        };
    }
}
