/*
 * Migrates stored line-switch feature data between versions 1 and 4, one version step at a time,
 * by rewriting the version number and adding or removing item tables. ConvertData picks an upward
 * or a downward chain of steps. Each step tests the version left by the step before it, so the
 * checks must stay in the order written. Going up from 1 adds a fade-values table, and going up
 * from 3 adds three level-two tables; the downward steps remove them again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FeatureGenerics.DataHandler;
using Utility;

class LineSwitchDataConverter : FeatureGenerics.Interfaces.IFeatureConversion
{
    #region IFeatureConversion Members

    /// <summary>
    /// Both the stored and the target version must lie in 1..4; for example, data at version 5 or a
    /// target of 0 gives false. ConvertData does not repeat this range check.
    /// </summary>
    public bool ConversionPossible(FeatureData data, int targetVersion)
    {
        if ((data.FeatureVersion < 1) || (data.FeatureVersion > 4))
        {
            return false;
        }
        else if ((targetVersion < 1) || (targetVersion > 4))
        {
            return false;
        }
        else return true;
    }

    public void ConvertData(FeatureData data, int targetVersion, System.Collections.Generic.List<string> warnings)
    {
        // Equal versions take the upward path. There, data already at 4 still gets the
        // missing-item check, while equal versions 1 to 3 run no step at all.
        if (data.FeatureVersion <= targetVersion)
        {
            ConvertToHighest(data, targetVersion);
        }
        else if (data.FeatureVersion > targetVersion)
        {
            ConvertToLowest(data, targetVersion);
        }
    }

    #endregion

    #region PrivateStaticMethods

    private static void ConvertToHighest(FeatureData data, int targetVersion)
    {
        // Each test reads the version set by the previous step, so one call can chain. For
        // example, 1 to 4 runs 1→2, 2→3 and 3→4, while 1 to 3 stops once the version reaches 3.
        if ((data.FeatureVersion == 1) && (targetVersion > 1))
        {
            ConvertVersionOneToTwo(data);
        }

        if ((data.FeatureVersion == 2) && (targetVersion > 2))
        {
            ConvertVersionTwoToThree(data);
        }

        if ((data.FeatureVersion == 3) && (targetVersion > 3))
        {
            ConvertVersionThreeToFour(data);
        }

        // This runs whenever the version ends at 4, including data that was already 4 on entry, so
        // older data lacking the level-two items gets them.
        if (data.FeatureVersion == 4)
        {
            ConvertVersionAnyToFour(data);
        }
    }

    private static void ConvertToLowest(FeatureData data, int targetVersion)
    {
        // This mirrors the upward chain. For example, 4 to 1 removes the level-two items, then
        // sets version 2, then removes the fade values.
        if ((data.FeatureVersion == 4) && (targetVersion < 4))
        {
            ConvertVersionFourToThree(data);
        }

        if ((data.FeatureVersion == 3) && (targetVersion < 3))
        {
            ConvertVersionThreeToTwo(data);
        }

        if ((data.FeatureVersion == 2) && (targetVersion < 2))
        {
            ConvertVersionTwoToOne(data);
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    // ConvertVersionThreeToFour
    // Make version changes as needed 
    /////////////////////////////////////////////////////////////////////////// 
    private static void ConvertVersionThreeToFour(FeatureData data)
    {
        data.FeatureVersion = 4;

        {
            // Each of the three items gets a table named after the item, with one column of the
            // same name and a single row holding 0 as its default.
            FeatureItemData dataItem = new FeatureItemData();
            dataItem.ItemName = FeatureSet.LineSwitch.LevelTwoEnabled;
            {
                DataTable dataTable = new DataTable(FeatureSet.LineSwitch.LevelTwoEnabled);
                dataTable.Columns.Add(FeatureSet.LineSwitch.LevelTwoEnabled, typeof(Boolean));
                dataTable.Rows.Add(new object[] { 0, });
                dataItem.FeatureData = dataTable;
            }
            data.ItemData.Add(dataItem.ItemName, dataItem);
        }

        {
            FeatureItemData dataItem = new FeatureItemData();
            dataItem.ItemName = FeatureSet.LineSwitch.LevelTwoDelayTime;
            {
                DataTable dataTable = new DataTable(FeatureSet.LineSwitch.LevelTwoDelayTime);
                dataTable.Columns.Add(FeatureSet.LineSwitch.LevelTwoDelayTime, typeof(Int32));
                dataTable.Rows.Add(new object[] { 0, });
                dataItem.FeatureData = dataTable;
            }
            data.ItemData.Add(dataItem.ItemName, dataItem);
        }

        {
            FeatureItemData dataItem = new FeatureItemData();
            dataItem.ItemName = FeatureSet.LineSwitch.LevelTwoValue;
            {
                DataTable dataTable = new DataTable(FeatureSet.LineSwitch.LevelTwoValue);
                dataTable.Columns.Add(FeatureSet.LineSwitch.LevelTwoValue, typeof(Int32));
                dataTable.Rows.Add(new object[] { 0, });
                dataItem.FeatureData = dataTable;
            }
            data.ItemData.Add(dataItem.ItemName, dataItem);
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    // ConvertVersionAnyToFour
    // Make version changes as needed 
    ///////////////////////////////////////////////////////////////////////////
    private static void ConvertVersionAnyToFour(FeatureData data)
    {
        // Setup the level two enabled data if not defined.
        if (!data.ItemData.ContainsKey(FeatureSet.LineSwitch.LevelTwoEnabled))
        {
            // Only LevelTwoEnabled is tested: if it is present, none of the three items is added.
            // Setting the version to 4 again here changes nothing.
            ConvertVersionThreeToFour(data);
        }
    }

    private static void ConvertVersionFourToThree(FeatureData data)
    {
        // Change Version Number to Be Older
        data.FeatureVersion = 3;

        // Remove Items From Dictionary
        data.ItemData.Remove(FeatureSet.LineSwitch.LevelTwoEnabled);
        data.ItemData.Remove(FeatureSet.LineSwitch.LevelTwoDelayTime);
        data.ItemData.Remove(FeatureSet.LineSwitch.LevelTwoValue);
    }

    private static void ConvertVersionThreeToTwo(FeatureData data)
    {
        // Versions 2 and 3 hold the same items, so stepping between them only changes the number.
        data.FeatureVersion = 2;
    }

    private static void ConvertVersionTwoToThree(FeatureData data)
    {
        data.FeatureVersion = 3;
    }

    private static void ConvertVersionTwoToOne(FeatureData data)
    {
        // Change Version Number to Be Older
        data.FeatureVersion = 1;

        // Remove Item From Dictionary
        data.ItemData.Remove(FeatureSet.LineSwitch.FadeValues);
    }
    
    private static void ConvertVersionOneToTwo(FeatureData data)
    {
        data.FeatureVersion = 2;

        // Add Item To Dictionary
        {
            // The fade-values item is one table with three Int32 columns (fade-on, switch-off
            // delay, fade-off) and a single row of zeros.
            FeatureItemData dataItem = new FeatureItemData();
            dataItem.ItemName = FeatureSet.LineSwitch.FadeValues;
            {
                DataTable dataTable = new DataTable(FeatureSet.LineSwitch.FadeValues);

                dataTable.Columns.Add(FeatureSet.LineSwitch.FadeOnTime, typeof(Int32));
                dataTable.Columns.Add(FeatureSet.LineSwitch.SwitchOffDelayTime, typeof(Int32));
                dataTable.Columns.Add(FeatureSet.LineSwitch.FadeOffTime, typeof(Int32));

                dataTable.Rows.Add(new object[] { 0, 0, 0 });

                dataItem.FeatureData = dataTable;
            }
            data.ItemData.Add(dataItem.ItemName, dataItem);
        }
    }

    #endregion
}
