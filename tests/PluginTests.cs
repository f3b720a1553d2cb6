using System;
using DriverStandIn;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using FeatureLineSwitch;
using Xunit;

public class PluginTests
{
    private readonly FeatureLineSwitch.FeatureLineSwitch _plugin = new FeatureLineSwitch.FeatureLineSwitch();

    private LineSwitchViewModel NewModel(int version)
    {
        return (LineSwitchViewModel)_plugin.GetViewModel(version, "any", "any");
    }

    [Fact]
    public void GetViewModel_CreatesTheModelWithItsDefaults()
    {
        var model = NewModel(3);

        Assert.Equal(("LineSwitch", "Line Switch", 3), (model.FeatureId, model.ReadableName, model.FeatureVersion));
        Assert.True(model.FeatureEnabled);
        Assert.Equal((80, 0, 100), (model.HighVoltageLevel.Value, model.HighVoltageLevel.Min, model.HighVoltageLevel.Max));
        Assert.Equal((100, 100, 0), (model.LowVoltageLevel.Value, model.LowVoltageLevel.Max, model.MinDimLevel.Value));
        Assert.Equal((255, 16383, 255), (model.FadeOnTime.Max, model.SwitchOffDelayTime.Max, model.FadeOffTime.Max));
        Assert.Equal((16383, 50, false), (model.LevelTwoSwitchOffDelayTime.Max, model.LevelTwo.Max, model.LevelTwoEnabled.Value));
        Assert.Equal((95, true), (model.Note1HighVoltageMaxValue, model.ShowNote2));
        Assert.True(model.IsValid);
    }

    [Fact]
    public void InitializeViewModel_TakesTheDriversProperties()
    {
        var model = NewModel(4);
        var driver = Driver.Parse("LineSwitchHasEnabled true\nLineSwitchNote1HighVoltageMaxValue 90\nLineSwitchShowNote2 false\nLineSwitchShowFadeOptions true");

        _plugin.InitializeViewModel(driver, model);

        Assert.Equal((true, 90, false), (model.HasEnabled, model.Note1HighVoltageMaxValue, model.ShowNote2));
        Assert.Equal((true, true), (model.HasFadeValues, model.HasSecondEnabled));
    }

    [Theory]
    [InlineData(1, "", true, false)]                            // version 1 keeps what it had
    [InlineData(2, "", false, false)]                           // from version 2 fade values only when shown
    [InlineData(3, "LineSwitchShowFadeOptions true", true, false)]
    [InlineData(4, "", false, true)]                            // from version 4 level two, unless the driver says not
    [InlineData(4, "LineSwitchHasLevelTwo false", false, false)]
    public void InitializeViewModel_FadeValuesAndLevelTwoFollowTheVersion(int version, string properties, bool fadeValues, bool levelTwo)
    {
        var model = NewModel(version);
        model.HasFadeValues = true;

        _plugin.InitializeViewModel(Driver.Parse(properties), model);

        Assert.Equal((fadeValues, levelTwo), (model.HasFadeValues, model.HasSecondEnabled));
    }

    [Fact]
    public void InitializeViewModel_RefusesAMissingOrForeignModelAndIgnoresOtherProperties()
    {
        Assert.Throws<ArgumentException>(() => _plugin.InitializeViewModel(Driver.Parse(""), null));
        Assert.Throws<InvalidCastException>(() => _plugin.InitializeViewModel(Driver.Parse(""), new ForeignViewModel()));

        var model = NewModel(4);
        _plugin.InitializeViewModel(null, model);
        Assert.False(model.HasSecondEnabled);
    }

    [Theory]
    [InlineData(FeatureScript.ScriptId_ReadValues2, typeof(LineSwitchFeature))]
    [InlineData(FeatureScript.ScriptId_WriteValues2, typeof(LineSwitchController))]
    [InlineData(FeatureScript.ScriptId_TimeSetup2, typeof(FadeFeature))]
    [InlineData(FeatureScript.ScriptId_TimeCheck2, typeof(ExtendedLineSwitchFeature))]
    [InlineData(FeatureScript.ScriptId_Fade, typeof(MemoryNodeConfigurator))]
    [InlineData("Unknown", null)]
    public void GetScript_PicksTheScriptById(string scriptId, Type scriptType)
    {
        Assert.Equal(scriptType, _plugin.GetScript(scriptId, Driver.Parse(""))?.GetType());
    }

    [Fact]
    public void ViewModels_CompareAndCopy()
    {
        var model = NewModel(2);
        var copy = (LineSwitchViewModelData)model.Clone();
        Assert.True(model.EqualsViewModelFromDevice(copy, true, true) && model.ExtendedEquals(copy));

        copy.MinDimLevel.Value = 7;   // the device's own, not compared
        copy.FeatureEnabled = false;
        Assert.True(model.EqualsViewModelFromDevice(copy, false, true));
        Assert.False(model.EqualsViewModelFromDevice(copy, true, false));
        copy.HighVoltageLevel.Value = 60;
        Assert.False(model.EqualsViewModelFromDevice(copy, false, true));
        copy.HasFadeValues = true;
        Assert.False(model.ExtendedEquals(copy));
        Assert.False(model.EqualsViewModelFromDevice(NewModel(3), false, false));
        Assert.False(model.EqualsViewModelFromDevice(new ForeignViewModel(), false, false));

        bool? edited = null;
        model.ViewModelChanged += e => edited = e;
        model.Copy(copy);
        Assert.Equal((60, 7, false, true), (model.HighVoltageLevel.Value, model.MinDimLevel.Value, model.FeatureEnabled, model.HasFadeValues));
        Assert.True(model.EqualsViewModelFromDevice(copy, true, true) && model.ExtendedEquals(copy));
        Assert.False(edited);
        model.LowVoltageLevel.Value = 3;
        Assert.True(edited);

        Assert.Throws<ArgumentException>(() => model.Copy(new ForeignViewModel()));
    }

    private sealed class ForeignViewModel : FeatureViewModel
    {
        public ForeignViewModel() : base("Other", "Other", 1, null) { }

        public override void InitializeParameterDictionary() { }

        public override object Clone() => this;

        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration) => false;

        public override bool ExtendedEquals(FeatureViewModel other) => false;
    }
}
