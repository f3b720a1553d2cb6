// Stand-in for the host's Utility library: only the members that the plug-in calls.
using System;

namespace Utility
{
    /// <summary>
    /// Names of a feature.
    /// </summary>
    public interface IFeatures
    {
        string FeatureId { get; }
    }

    /// <summary>
    /// Names of the line switch feature, its data items and their columns.
    /// </summary>
    public sealed class LineSwitchFeatures : IFeatures
    {
        public string FeatureId => "LineSwitch";
        public string ShortName => "Line Switch";
        public string Enabled => "Enabled";
        public string Values => "Values";
        public string FadeValues => "FadeValues";
        public string MinDimLevel => "MinDimLevel";
        public string HighVoltageLevel => "HighVoltageLevel";
        public string LowVoltageLevel => "LowVoltageLevel";
        public string FadeOnTime => "fadeOnTime";
        public string SwitchOffDelayTime => "switchOffDelayTime";
        public string FadeOffTime => "fadeOffTime";
        public string LevelTwoEnabled => "LevelTwoEnabled";
        public string LevelTwoValue => "LevelTwoValue";
        public string LevelTwoDelayTime => "LevelTwoDelayTime";
        public int ValueMax => 100;
        public int ValueMin => 0;
    }

    /// <summary>
    /// The features that the host knows.
    /// </summary>
    public static class FeatureSet
    {
        public static readonly LineSwitchFeatures LineSwitch = new LineSwitchFeatures();
    }

    public static class Conversion
    {
        public static byte[] ToBigEndianByteArray(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        public static byte ToByte(bool value)
        {
            return value ? (byte)1 : (byte)0;
        }
    }

    public static class Dali
    {
        /// <summary>
        /// Converts a DALI arc power level to a light level in percent (logarithmic dimming curve).
        /// </summary>
        public static int ArcPowerToLightLevel(int arcPower)
        {
            return arcPower == 0 ? 0 : (int)Math.Round(Math.Pow(10, (arcPower - 1) * 3.0 / 253 - 1));
        }
    }
}

namespace Utility.Types
{
    public enum LineSwitchPolarity
    {
        Positive,
        Negative
    }
}
