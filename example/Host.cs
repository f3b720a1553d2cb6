using System.Collections.Generic;
using System.Data;
using DriverStandIn;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

/// <summary>
/// The host's part: joins the Line Switch plug-in to a driver as the configuration tool does.
/// </summary>
public sealed class Host
{
    public Host(Driver driver)
    {
        IFeaturePlugin plugin = new FeatureLineSwitch.FeatureLineSwitch();
        Driver = driver;
        ViewModel = plugin.GetViewModel(driver.FeatureVersion, plugin.FeatureId, FeatureSet.LineSwitch.ShortName);
        plugin.InitializeViewModel(driver, ViewModel);
        Handler = plugin.GetDataHandler(ViewModel, FeatureSet.LineSwitch);
        Handler.Script = plugin.GetScript(driver.ScriptId, driver);
        Handler.ReadNode = Handler.WriteNode = new NetworkNode();
        Handler.ErrorMessage += (message, exception) => Errors.Add(message);
    }

    public Driver Driver { get; }

    public FeatureViewModel ViewModel { get; }

    public FeatureDataHandlerBase Handler { get; }

    public IFileDataHandler Files => (IFileDataHandler)Handler;

    public List<string> Errors { get; } = new List<string>();

    /// <summary>
    /// Reads the enabled flag and the configuration, and takes what was read into the view model.
    /// </summary>
    public void Read()
    {
        Handler.ReadEnabled();
        Handler.ReadConfiguration();
        ViewModel.Copy(Handler.TempModel);
    }

    /// <summary>
    /// Loads feature data into the view model and writes it to the driver, unless it is refused.
    /// </summary>
    public void Load(FeatureData data)
    {
        var loaded = Files.SetFeatureData(data, true, true);
        if (loaded == null)
        {
            return;
        }

        ViewModel.Copy(loaded);
        if (!ViewModel.IsValid)
        {
            Errors.Add("The loaded values are out of range.");
            return;
        }

        Handler.WriteConfiguration();
        Handler.WriteEnabled();
    }

    /// <summary>
    /// Writes feature data as XML: the item tables with their schema, the feature id and version.
    /// </summary>
    public static void SaveFile(FeatureData data, string path)
    {
        var set = new DataSet("FeatureData");
        set.ExtendedProperties["FeatureId"] = data.FeatureId;
        set.ExtendedProperties["FeatureVersion"] = data.FeatureVersion.ToString();
        foreach (var item in data.ItemData.Values)
        {
            set.Tables.Add(item.FeatureData.Copy());
        }
        set.WriteXml(path, XmlWriteMode.WriteSchema);
    }

    public static FeatureData LoadFile(string path)
    {
        var set = new DataSet();
        set.ReadXml(path, XmlReadMode.ReadSchema);
        var data = new FeatureData((string)set.ExtendedProperties["FeatureId"], null, int.Parse((string)set.ExtendedProperties["FeatureVersion"]));
        foreach (DataTable table in set.Tables)
        {
            data.ItemData.Add(table.TableName, new FeatureItemData { ItemName = table.TableName, FeatureData = table });
        }
        return data;
    }
}
