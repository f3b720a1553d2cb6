/*
 * Moves line-switch settings between the view model and FeatureData tables for saving and loading,
 * and drives device reads and writes through the Script object. GetFeatureData builds one
 * single-row DataTable per item and keys each item by its name. SetFeatureData converts incoming
 * data to the current feature version, checks that the required items are present, and fills a
 * clone of the model. Read calls pass a feature name to ExecuteReadWriteFunction, and
 * HandleFeatureDataReceived uses that same name to copy the returned table into TempModel. Write
 * calls send values from Model. The optional items follow the Model flags HasEnabled,
 * HasFadeValues and HasSecondEnabled, and the types that Script can be cast to.
 */
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.ViewModel;
using FeatureLineSwitch;
using System;
using System.Collections.Generic;
using System.Data;
using Utility;

/// <summary>
/// This class implements the FileDataHandler for the line switching.
/// </summary>
internal class LineSwitchViewModelIO : FeatureDataHandlerBase, IFileDataHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LineSwitchViewModelIO"/> class.
    /// </summary>
    /// <param name="model">The model.</param>
    public LineSwitchViewModelIO(LineSwitchViewModel model) :
        base(model, Utility.FeatureSet.LineSwitch)
    {
        
    }

    /// <summary>
    /// Gets the model.
    /// </summary>
    private LineSwitchViewModelData Model
    {
        // The `as` cast yields null when the base model is of another type, so every member that
        // dereferences Model would then throw a NullReferenceException.
        get { return base.Model as LineSwitchViewModelData; }
    }

    /// <summary>
    /// Gets the temporary model.
    /// </summary>
    private LineSwitchViewModelData TempModel
    {
        // TempModel is the target for values that arrive from the device in
        // HandleFeatureDataReceived; saving and writing read from Model instead.
        get { return base.TempModel as LineSwitchViewModelData; }
    }
    
    /// <summary>
    /// Checks whether the FeatureData to save is Valid. If either is not valid false is returned.
    /// </summary>
    /// <returns></returns>
    public bool IsDataValidForSaving()
    {
        // Only Model is checked here; TempModel's state has no effect on the result.
        return Model.IsValid;
    }


    /// <summary>
    /// Gets the Feature Data that has to be saved in a XML dataformat for example. 
    /// </summary>
    /// <param name="allowSaving">if set to <c>true</c> the currently read data can be saved to the device.</param>
    /// <returns></returns>
    public FeatureData GetFeatureData(bool allowSaving)
    {
        // The FeatureData is created before any check, so the caller always gets a non-null object
        // carrying the id, extension and version; when the model is invalid or allowSaving is
        // false it holds no items.
        var data = new FeatureData(FeatureId, Model.FeatureIdExtension, Model.FeatureVersion);
        
        if (Model.IsValid)
        {
            if (allowSaving == true)
            {
                if (Model.HasEnabled == true)
                {
                    // For the enabled item the table name, the item name and the single column
                    // name are all the same Enabled key.
                    var enabledTable = new DataTable(FeatureSet.LineSwitch.Enabled);
                    enabledTable.Columns.Add(FeatureSet.LineSwitch.Enabled, typeof(bool));
                    var enabledItemData = new FeatureItemData
                    {
                        ItemName = FeatureSet.LineSwitch.Enabled,
                        FeatureData = enabledTable,
                    };
                    // The row can be added after the item is built because the item holds a
                    // reference to the same table.
                    enabledTable.Rows.Add(Model.FeatureEnabled);

                    // Items are keyed by ItemName, and SetFeatureData looks them up by these same
                    // keys, so the names must match on both sides.
                    data.ItemData.Add(enabledItemData.ItemName, enabledItemData);
                }


                // The Values item is written whenever saving is allowed, because SetFeatureData
                // rejects any data that lacks it.
                var valuesTable = new DataTable(FeatureSet.LineSwitch.Values);
                var valuesItemData = new FeatureItemData
                {
                    ItemName = FeatureSet.LineSwitch.Values,
                    FeatureData = valuesTable,
                };
                valuesTable.Columns.Add(FeatureSet.LineSwitch.HighVoltageLevel, typeof(int));
                valuesTable.Columns.Add(FeatureSet.LineSwitch.LowVoltageLevel, typeof(int));
                // Row values follow the column order, high level first and then low. MinDimLevel
                // is not saved; on load it is taken from the current model instead.
                valuesTable.Rows.Add(Model.HighVoltageLevel.Value, Model.LowVoltageLevel.Value);

                data.ItemData.Add(valuesItemData.ItemName, valuesItemData);


                if (Model.HasFadeValues == true)
                {
                    var fadeValuesTable = new System.Data.DataTable(FeatureSet.LineSwitch.FadeValues);
                    var fadeValuesItemData = new FeatureItemData
                    {
                        ItemName = FeatureSet.LineSwitch.FadeValues,
                        FeatureData = fadeValuesTable,
                    };

                    fadeValuesTable.Columns.Add(FeatureSet.LineSwitch.FadeOnTime, typeof(int));
                    fadeValuesTable.Columns.Add(FeatureSet.LineSwitch.SwitchOffDelayTime, typeof(int));
                    fadeValuesTable.Columns.Add(FeatureSet.LineSwitch.FadeOffTime, typeof(int));
                    // The three values follow the column order: fade-on time, switch-off delay
                    // time, fade-off time.
                    fadeValuesTable.Rows.Add(Model.FadeOnTime.Value, Model.SwitchOffDelayTime.Value, Model.FadeOffTime.Value);
                    
                    data.ItemData.Add(fadeValuesItemData.ItemName, fadeValuesItemData);
                }

                // Level two is stored as three separate single-column items. On load, only
                // LevelTwoEnabled is checked for presence, but all three are then read.
                if (Model.HasSecondEnabled == true)
                {
                    var levelTwoEnabledTable = new DataTable(FeatureSet.LineSwitch.LevelTwoEnabled);
                    var levelTwoEnabledItemData = new FeatureItemData
                    {
                        ItemName = FeatureSet.LineSwitch.LevelTwoEnabled,
                        FeatureData = levelTwoEnabledTable,
                    };
                    levelTwoEnabledTable.Columns.Add(FeatureSet.LineSwitch.LevelTwoEnabled, typeof(bool));
                    levelTwoEnabledTable.Rows.Add(Model.LevelTwoEnabled.Value);

                    data.ItemData.Add(levelTwoEnabledItemData.ItemName, levelTwoEnabledItemData);
                    

                    var levelTwoDelayTimeTable = new DataTable(FeatureSet.LineSwitch.LevelTwoDelayTime);
                    var levelTwoDelayTimeItemData = new FeatureItemData
                    {
                        ItemName = FeatureSet.LineSwitch.LevelTwoDelayTime,
                        FeatureData = levelTwoDelayTimeTable,
                    };
                    levelTwoDelayTimeTable.Columns.Add(FeatureSet.LineSwitch.LevelTwoDelayTime, typeof(int));
                    levelTwoDelayTimeTable.Rows.Add(Model.LevelTwoSwitchOffDelayTime.Value);

                    data.ItemData.Add(levelTwoDelayTimeItemData.ItemName, levelTwoDelayTimeItemData);


                    var levelTwoValueTable = new DataTable(FeatureSet.LineSwitch.LevelTwoValue);
                    var levelTwoValueItemData = new FeatureItemData
                    {
                        ItemName = FeatureSet.LineSwitch.LevelTwoValue,
                        FeatureData = levelTwoValueTable,
                    };
                    levelTwoValueTable.Columns.Add(FeatureSet.LineSwitch.LevelTwoValue, typeof(int));
                    levelTwoValueTable.Rows.Add(Model.LevelTwo.Value);

                    data.ItemData.Add(levelTwoValueItemData.ItemName, levelTwoValueItemData);
                }
                
            }
        }
        else
        {
            // An invalid model is reported, and the empty FeatureData is still returned rather
            // than null.
            string msg = string.Format(FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid, FeatureId);
            InvokeErrorMessage(msg, null);
        }

        return data;
    }

    /// <summary>
    /// Sets the Feature Data, that was read before from a XML dataformat for example. 
    /// </summary>
    /// <param name="data">The Feature Data.</param>
    /// <param name="allowLoadingEnabled"><c>true</c> if the enabled data is allowed to load.</param>
    /// <param name="allowLoadingConfiguration"><c>true</c> if the configuration data is allowed to load.</param>
    /// <returns></returns>
    public FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
    {
        // Incoming data is converted to the version of the current model before any item is read,
        // so the lookups below see the current layout.
        var currentFeatureVersion = Model.FeatureVersion;
        IFeatureConversion conversion = new LineSwitchDataConverter();
        // If conversion from the data's version is not possible, the error names both the feature
        // id and the data's version, and null is returned.
        if (conversion.ConversionPossible(data, currentFeatureVersion) == true)
        {
            var conversionErrorCodes = new List<string>();
            try
            {
                // Conversion works on the passed data object. Codes collected in
                // conversionErrorCodes are not examined here; only a thrown exception aborts
                // loading.
                conversion.ConvertData(data, currentFeatureVersion, conversionErrorCodes);
            }
            catch (Exception)
            {
                // Any exception during conversion is reported as invalid loaded data, and loading
                // stops with null.
                string message = string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid, data.FeatureId);
                InvokeErrorMessage(message, null);
                return null;
            }

        }
        else
        {
            string message = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, data.FeatureId, data.FeatureVersion);
            InvokeErrorMessage(message, null);
            return null;
        }
        

        // The Values item is required even when allowLoadingConfiguration is false, so a file
        // without it is always rejected.
        if (data.ItemData.ContainsKey(FeatureSet.LineSwitch.Values) == false)
        {
            string msg = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId);
            InvokeErrorMessage(msg, null);
            return null;
        }

        // Values are applied to a clone, so every rejection path above and below leaves Model
        // untouched, and the caller receives the new instance.
        var model = Model.Clone() as LineSwitchViewModelData;


        // The fade check uses the clone's flag, while the enabled and level-two checks below use
        // Model's flags.
        if (model.HasFadeValues == true)
        {
            if (data.ItemData.ContainsKey(FeatureSet.LineSwitch.FadeValues) == false)
            {
                string msg = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId);
                InvokeErrorMessage(msg, null);
                return null;
            }
        }

        if (Model.HasEnabled == true)
        {
            if (data.ItemData.ContainsKey(FeatureSet.LineSwitch.Enabled) == false)
            {
                string msg = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId);
                InvokeErrorMessage(msg, null);
                return null;
            }
        }


        // Taken together with the next check, the LevelTwoEnabled item must be present exactly
        // when HasSecondEnabled is true; a file with level-two data for a model without it is
        // rejected.
        if (Model.HasSecondEnabled == false)
        {
            if (data.ItemData.ContainsKey(FeatureSet.LineSwitch.LevelTwoEnabled) == true)
            {
                string msg = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId);
                InvokeErrorMessage(msg, null);
                return null;
            }
        }

        if (Model.HasSecondEnabled == true)
        {
            if (data.ItemData.ContainsKey(FeatureSet.LineSwitch.LevelTwoEnabled) == false)
            {
                string msg = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId);
                InvokeErrorMessage(msg, null);
                return null;
            }
        }


        // Enabled is loaded only when the model supports it and the caller allows it; otherwise
        // the clone keeps its current FeatureEnabled value.
        if ((Model.HasEnabled == true) && (allowLoadingEnabled == true))
        {
            var enabledItem = data.ItemData[FeatureSet.LineSwitch.Enabled];
            // Only row 0 is read. The unboxing cast requires the cell to hold a bool, or it throws
            // InvalidCastException.
            model.FeatureEnabled = (bool)enabledItem.FeatureData.Rows[0][FeatureSet.LineSwitch.Enabled];
        }

        

        if (allowLoadingConfiguration == true)
        {
            var valueItem = data.ItemData[FeatureSet.LineSwitch.Values];
            // The unboxing casts require the cells to hold int values; a cell of another numeric
            // type, such as long, would throw.
            model.HighVoltageLevel.Value = (int)valueItem.FeatureData.Rows[0][FeatureSet.LineSwitch.HighVoltageLevel];
            // The file carries no MinDimLevel column, so the value read from the device into Model
            // is carried over.
            model.MinDimLevel.Value = Model.MinDimLevel.Value;
            model.LowVoltageLevel.Value = (int)valueItem.FeatureData.Rows[0][FeatureSet.LineSwitch.LowVoltageLevel];


            if (model.HasFadeValues == true)
            {
                var fadeValueItem = data.ItemData[FeatureSet.LineSwitch.FadeValues];
                model.FadeOnTime.Value = (int)fadeValueItem.FeatureData.Rows[0][FeatureSet.LineSwitch.FadeOnTime];
                model.SwitchOffDelayTime.Value = (int)fadeValueItem.FeatureData.Rows[0][FeatureSet.LineSwitch.SwitchOffDelayTime];
                model.FadeOffTime.Value = (int)fadeValueItem.FeatureData.Rows[0][FeatureSet.LineSwitch.FadeOffTime];
            }

            // The three level-two items are read by key here. Only LevelTwoEnabled was checked
            // above, so a missing delay or value item throws KeyNotFoundException.
            if (model.HasSecondEnabled == true)
            {
                var levelTwoEnabledItem = data.ItemData[FeatureSet.LineSwitch.LevelTwoEnabled];
                model.LevelTwoEnabled.Value = (bool)levelTwoEnabledItem.FeatureData.Rows[0][FeatureSet.LineSwitch.LevelTwoEnabled];

                var levelTwoDelayTimeItem = data.ItemData[FeatureSet.LineSwitch.LevelTwoDelayTime];
                model.LevelTwoSwitchOffDelayTime.Value = (int)levelTwoDelayTimeItem.FeatureData.Rows[0][FeatureSet.LineSwitch.LevelTwoDelayTime];

                var levelTwoValueItem = data.ItemData[FeatureSet.LineSwitch.LevelTwoValue];
                model.LevelTwo.Value = (int)levelTwoValueItem.FeatureData.Rows[0][FeatureSet.LineSwitch.LevelTwoValue];
            }
        }

        // Validation runs once, after all fields are set, so it sees the combined values. Its
        // outcome does not stop the clone from being returned.
        model.Validate();

        return model;
    }




    /// <summary>
    /// Reads the configuration from the device.
    /// </summary>
    public override void ReadConfiguration()
    {
        // LineSwitchScript is used without a null check, so Script must be castable to it. The
        // FadeFeature and LineSwitchController reads only run when those casts succeed.
        var lineSwitchScript = Script as LineSwitchScript;
        var lineSwitchScriptV2 = Script as FadeFeature;
        var lineSwitchScriptV4 = Script as LineSwitchController;

        // Each read is tagged with a feature name, and HandleFeatureDataReceived routes the
        // received table by that same name. MinDimLevel is read here but never written back.
        ExecuteReadWriteFunction(() => lineSwitchScript.ReadMinDimLevel(ReadNode), FeatureSet.LineSwitch.MinDimLevel);
        ExecuteReadWriteFunction(() => lineSwitchScript.RefreshLevels(ReadNode), FeatureSet.LineSwitch.Values);

        if (lineSwitchScriptV2 != null)
        {
            ExecuteReadWriteFunction(() => lineSwitchScriptV2.ReadFadeValues(ReadNode), FeatureSet.LineSwitch.FadeValues);
        }

        if (lineSwitchScriptV4 != null)
        {
            ExecuteReadWriteFunction(() => lineSwitchScriptV4.ReadLevelTwoEnabled(ReadNode), FeatureSet.LineSwitch.LevelTwoEnabled);
            ExecuteReadWriteFunction(() => lineSwitchScriptV4.ReadDelayTime(ReadNode), FeatureSet.LineSwitch.LevelTwoDelayTime);
            ExecuteReadWriteFunction(() => lineSwitchScriptV4.ReadLevelTwoValue(ReadNode), FeatureSet.LineSwitch.LevelTwoValue);
        }
    }

    /// <summary>
    /// Reads the enabled flag.
    /// </summary>
    public override void ReadEnabled()
    {
        // The enabled state is read through a separate LineSwitchFeature cast, and only when the
        // model supports the flag.
        if (Model.HasEnabled == true)
        {
            var lineSwitchScript = Script as LineSwitchFeature;

            ExecuteReadWriteFunction(() => lineSwitchScript.ReadEnabledState(ReadNode), FeatureSet.LineSwitch.Enabled);
        }
    }


    /// <summary>
    /// Writes the configuration to the device.
    /// </summary>
    public override void WriteConfiguration()
    {
        var lineSwitchScript = Script as LineSwitchScript;
        var lineSwitchScriptV2 = Script as FadeFeature;
        var lineSwitchScriptV4 = Script as LineSwitchController;

        // Writes take their values from Model, not TempModel, so device reads do not feed into a
        // write unless the values reach Model elsewhere.
        ExecuteReadWriteFunction(() => lineSwitchScript.WriteLevels(Model.HighVoltageLevel.Value, Model.LowVoltageLevel.Value, WriteNode), FeatureSet.LineSwitch.Values);

        if (lineSwitchScriptV2 != null)
        {
            ExecuteReadWriteFunction(() => lineSwitchScriptV2.WriteFadeValues(Model.FadeOnTime.Value, Model.SwitchOffDelayTime.Value, Model.FadeOffTime.Value, WriteNode), FeatureSet.LineSwitch.FadeValues);
        }

        if (lineSwitchScriptV4 != null)
        {
            // Whether level-two values are written depends on the script type, not on
            // HasSecondEnabled.
            ExecuteReadWriteFunction(() => lineSwitchScriptV4.WriteLevelTwoEnabled(Model.LevelTwoEnabled.Value, WriteNode), FeatureSet.LineSwitch.LevelTwoEnabled);
            ExecuteReadWriteFunction(() => lineSwitchScriptV4.WriteDelayTime(Model.LevelTwoSwitchOffDelayTime.Value, WriteNode), FeatureSet.LineSwitch.LevelTwoDelayTime);
            ExecuteReadWriteFunction(() => lineSwitchScriptV4.WriteLevelTwoValue(Model.LevelTwo.Value, WriteNode), FeatureSet.LineSwitch.LevelTwoValue);
        }
    }

    /// <summary>
    /// Writes the enabled flag.
    /// </summary>
    public override void WriteEnabled()
    {
        if (Model.HasEnabled == true)
        {
            var lineSwitchScript = Script as LineSwitchFeature;

            // The enabled write mirrors ReadEnabled: it runs only when HasEnabled is true, and it
            // uses the LineSwitchFeature cast.
            ExecuteReadWriteFunction(() => lineSwitchScript.WriteEnabledState(Model.FeatureEnabled, WriteNode), FeatureSet.LineSwitch.Enabled);
        }
    }

    /// <summary>
    /// Handles the feature data received.
    /// </summary>
    /// <param name="featureName"></param>
    public override void HandleFeatureDataReceived(string featureName)
    {
        // The table returned for the name is read only at row 0. Names that match no branch below
        // are ignored.
        var data = Script.GetData(featureName);

        if (featureName == FeatureSet.LineSwitch.Enabled)
        {
            // Received values go into TempModel, keeping device results apart from Model until
            // they are moved across elsewhere.
            TempModel.FeatureEnabled = (bool)data.Rows[0][FeatureSet.LineSwitch.Enabled];
        }
        else if (featureName == Utility.FeatureSet.LineSwitch.MinDimLevel)
        {
            TempModel.MinDimLevel.Value = (int)data.Rows[0][FeatureSet.LineSwitch.MinDimLevel];
        }
        else if (featureName == FeatureSet.LineSwitch.Values)
        {
            // One Values table fills both levels; the order of the two assignments does not
            // matter.
            TempModel.LowVoltageLevel.Value = (int)data.Rows[0][FeatureSet.LineSwitch.LowVoltageLevel];
            TempModel.HighVoltageLevel.Value = (int)data.Rows[0][FeatureSet.LineSwitch.HighVoltageLevel];
        }
        else if (featureName == FeatureSet.LineSwitch.FadeValues)
        {
            TempModel.FadeOnTime.Value = (int)data.Rows[0][FeatureSet.LineSwitch.FadeOnTime];
            TempModel.SwitchOffDelayTime.Value = (int)data.Rows[0][FeatureSet.LineSwitch.SwitchOffDelayTime];
            TempModel.FadeOffTime.Value = (int)data.Rows[0][FeatureSet.LineSwitch.FadeOffTime];
        }
        else if (featureName == FeatureSet.LineSwitch.LevelTwoEnabled)
        {
            TempModel.LevelTwoEnabled.Value = (bool)data.Rows[0][FeatureSet.LineSwitch.LevelTwoEnabled];
        }
        else if (featureName == FeatureSet.LineSwitch.LevelTwoDelayTime)
        {
            TempModel.LevelTwoSwitchOffDelayTime.Value = (int)data.Rows[0][FeatureSet.LineSwitch.LevelTwoDelayTime];
        }
        else if (featureName == FeatureSet.LineSwitch.LevelTwoValue)
        {
            TempModel.LevelTwo.Value = (int)data.Rows[0][FeatureSet.LineSwitch.LevelTwoValue];
        }
    }
}
