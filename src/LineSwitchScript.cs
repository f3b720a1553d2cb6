using System;
using System.Collections.Generic;
using System.Data;
using FeatureGenerics;
using FeatureGenerics.Scripts;
using FeatureLineSwitch;
using NetworkLayout;
using Utility;
using Utility.Types;
using CommLayer;
using DeviceLayerInterface;
using CommLayerInterface;

/// <summary>
/// Script class for LineSwitch
/// </summary>
abstract class LineSwitchScript : FeatureScript
{
    /// <summary>
    /// Levels are two bytes at addresses 4 and 6 of this bank, and polarity is one byte at address
    /// 8.
    /// </summary>
    private const ushort LINESWITCHMB = 25605;
    private const byte ACTIVE_LEVEL = 4;
    private const byte INACTIVE_LEVEL = 6;
    private const byte POLARITY = 8;
    private const byte MIN_DIMLEVEL_COMMAND = 154;
    private const ushort PRODUCT_PROPERTIES_MB = 25650;
    private const byte MIN_DIM_LEVEL_ADDR = 65;

    private int _activeLevel;
    private int _inactiveLevel;
    private int _polarity;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="commManager"></param>
    protected LineSwitchScript(ICommunicationManager commManager)
        : base(commManager)
    {
        // setup object for storing
        DataTable dataTable = new DataTable(FeatureSet.LineSwitch.Values);
        dataTable.Columns.Add(FeatureSet.LineSwitch.HighVoltageLevel, typeof(int));
        dataTable.Columns.Add(FeatureSet.LineSwitch.LowVoltageLevel, typeof(int));
        FeatureData.Add(FeatureSet.LineSwitch.Values, dataTable);

        DataTable dataTable2 = new DataTable(FeatureSet.LineSwitch.MinDimLevel);
        dataTable2.Columns.Add(FeatureSet.LineSwitch.MinDimLevel, typeof(int));
        FeatureData.Add(FeatureSet.LineSwitch.MinDimLevel, dataTable2);
    }

    /// <summary>
    /// Apply the levels and polarity to the specified node.
    /// </summary>
    /// <param name="activeLevel"></param>
    /// <param name="inactiveLevel"></param>
    /// <param name="polarity"></param>
    /// <param name="node"></param>
    protected abstract void SendLevelCommand(int activeLevel, int inactiveLevel, int polarity, NetworkNode node);

    /// <summary>
    /// Read levels from specified node
    /// </summary>
    /// <param name="node"></param>
    internal void RefreshLevels(NetworkNode node)
    {
        FeatureData[FeatureSet.LineSwitch.Values].Clear();

        // queue command to read current levels
        QueueAction(() => ReadLevelBanks(node), FeatureSet.LineSwitch.Values, ReadWriteStatus.Get, node);
    }

    /// <summary>
    /// Send power levels to node.
    /// </summary>
    /// <param name="highVoltLevel"></param>
    /// <param name="lowVoltLevel"></param>
    /// <param name="node"></param>
    internal void WriteLevels(int highVoltLevel,
        int lowVoltLevel,
        NetworkNode node)
    {
        // The table is cleared before validation, so a rejected call still leaves it empty.
        FeatureData[FeatureSet.LineSwitch.Values].Clear();

        // validate
        if (highVoltLevel > FeatureSet.LineSwitch.ValueMax || highVoltLevel < FeatureSet.LineSwitch.ValueMin)
            throw new ArgumentException(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange, Strings.Level_Normal, Strings.FeatureName));

        if (lowVoltLevel > FeatureSet.LineSwitch.ValueMax || lowVoltLevel < FeatureSet.LineSwitch.ValueMin)
            throw new ArgumentException(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange, Strings.Level_Emergency, Strings.FeatureName));

        // Levels are scaled by ValueMax. Polarity is Positive only when high is above low; equal
        // levels give Negative.
        int active = (highVoltLevel * FeatureSet.LineSwitch.ValueMax), inactive = (lowVoltLevel * FeatureSet.LineSwitch.ValueMax), polarity = active > inactive ? (int)LineSwitchPolarity.Positive : (int)LineSwitchPolarity.Negative;
        // The active level sent is always the larger scaled level and the inactive one the
        // smaller. For example, high 5 and low 95 give Negative, with active 95·ValueMax and
        // inactive 5·ValueMax. AddData undoes this swap on read.
        int activeLevel = (polarity == (int)LineSwitchPolarity.Positive) ? active : inactive;
        int inactiveLevel = (polarity == (int)LineSwitchPolarity.Positive) ? inactive : active;

        QueueAction(() => SendLevelCommand(activeLevel, inactiveLevel, polarity, node), FeatureSet.LineSwitch.Values,
            ReadWriteStatus.Set, node);
    }

    /// <summary>
    /// Clear and read back the min dim level.
    /// </summary>
    /// <param name="node"></param>
    internal void ReadMinDimLevel(NetworkNode node)
    {
        FeatureData[FeatureSet.LineSwitch.MinDimLevel].Clear();

        QueueAction(() => ReadMinDimLevelCommand(node), FeatureSet.LineSwitch.MinDimLevel,
            ReadWriteStatus.Get, node);
    }

    /// <summary>
    /// Send min dim level command.
    /// </summary>
    /// <param name="node"></param>
    protected virtual void ReadMinDimLevelCommand(NetworkNode node)
    {
        base.ReadCommand(MIN_DIMLEVEL_COMMAND, (message) => ReceiveMinDimLevel(message, node), node);
    }


    /// <summary>
    /// Add data to the min dim level table.
    /// </summary>
    /// <param name="minDimLevel"></param>
    protected void AddMinDimLevelRow(int minDimLevel)
    {
        FeatureData[FeatureSet.LineSwitch.MinDimLevel].Rows.Add(minDimLevel);
    }

    /// <summary>
    /// Add data to the data table.
    /// </summary>
    /// <param name="activeLevel"></param>
    /// <param name="inactiveLevel"></param>
    /// <param name="polarity"></param>
    private void AddData(int activeLevel,
        int inactiveLevel,
        int polarity)
    {
        // For Negative polarity the stored active level is the low voltage one, so the values are
        // swapped back into high, low column order.
        if (polarity == (int)LineSwitchPolarity.Positive)
            FeatureData[FeatureSet.LineSwitch.Values].Rows.Add(activeLevel, inactiveLevel);
        else
            FeatureData[FeatureSet.LineSwitch.Values].Rows.Add(inactiveLevel, activeLevel);
    }

    /// <summary>
    /// Receive the values from our read request
    /// </summary> 
    /// <param name="message"></param>
    private void ReceiveValues(CommunicationMessage message)
    {
        // Check the address and update our values
        byte address = message.Addr;
        // Level replies are only kept in fields. A row is added when the polarity reply arrives,
        // using whatever the fields hold then, including values from an earlier read if a level
        // reply is missing.
        if (address == ACTIVE_LEVEL)
        {
            // Read as a big-endian 16-bit value and divided by ValueMax, so any remainder is
            // dropped.
            _activeLevel = ((message.Data[0] << 8) + message.Data[1]) / FeatureSet.LineSwitch.ValueMax;
        }
        else if (address == INACTIVE_LEVEL)
        {
            _inactiveLevel = ((message.Data[0] << 8) + message.Data[1]) / FeatureSet.LineSwitch.ValueMax;
        }
        else if (address == POLARITY)
        {
            _polarity = message.Data[0];

            // add data to the table
            AddData(_activeLevel, _inactiveLevel, _polarity);
        }
    }

    /// <summary>
    /// Request the values from memory
    /// </summary>
    /// <param name="node"></param>
    private void ReadLevelBanks(NetworkNode node)
    {
        // Polarity is requested last because its reply is the one that writes the row.
        base.ReadMemoryBank(LINESWITCHMB, ACTIVE_LEVEL, 2, ReceiveValues, node);

        base.ReadMemoryBank(LINESWITCHMB, INACTIVE_LEVEL, 2, ReceiveValues, node);

        base.ReadMemoryBank(LINESWITCHMB, POLARITY, 1, ReceiveValues, node);
    }

    /// <summary>
    /// Receive Min Dim Level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="node">The network node</param>
    private void ReceiveMinDimLevel(CommunicationMessage message, NetworkNode node)
    {
        // A failed Response to the command triggers one read of the min dim byte from the product
        // properties bank. That reply is handled by this same method.
        if (message.Result != Result.Success && message.Type == MessageType.Response)
        {
            base.SetReadWriteStatus(true);

            QueueActionsToExistingSubQueue(new List<Action>()
            { () => ReadMinDimBank(node)}, FeatureSet.LineSwitch.MinDimLevel, ReadWriteStatus.Get, node);
        }
        else
        {
            // Every other message lands here, including failures of other types. Only Response
            // data is treated as DALI arc power and converted; anything else is stored as the raw
            // byte.
            int minDimLevel = message.Data[0];
            // convert the arc power value to a light level
            if (message.Type == MessageType.Response)
                minDimLevel = Dali.ArcPowerToLightLevel(minDimLevel);

            AddMinDimLevelRow(minDimLevel);
        }
    }

    /// <summary>
    /// Request the min dim level from memory
    /// </summary>
    /// <param name="node"></param>
    private void ReadMinDimBank(NetworkNode node)
    {
        base.ReadMemoryBank(PRODUCT_PROPERTIES_MB, MIN_DIM_LEVEL_ADDR, 1, (message) => ReceiveMinDimLevel(message, node), node);
    }
}
