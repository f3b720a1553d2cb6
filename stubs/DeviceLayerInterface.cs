// Stand-in for the host's DeviceLayerInterface library: the device properties that the plug-in reads.
namespace DeviceLayerInterface
{
    public interface IDeviceProperties
    {
    }
}

namespace DeviceLayerInterface.FeatureProperties
{
    public interface IPropertiesLineSwitch : IDeviceProperties
    {
        bool? LineSwitchHasEnabled { get; }
        int? LineSwitchNote1HighVoltageMaxValue { get; }
        bool? LineSwitchShowNote2 { get; }
        bool? LineSwitchShowFadeOptions { get; }
        bool? LineSwitchHasLevelTwo { get; }
    }
}
