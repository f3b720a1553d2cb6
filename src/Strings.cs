/*
 * Fixed English texts: the feature's display name and the labels for the normal-voltage and
 * emergency-voltage levels.
 */
namespace FeatureLineSwitch
{
    /// <summary>
    /// The plug-in's own texts.
    /// </summary>
    internal static class Strings
    {
        internal static string FeatureName => "Line Switch";

        internal static string Level_Normal => "Level at normal voltage";

        internal static string Level_Emergency => "Level at emergency voltage";
    }
}
