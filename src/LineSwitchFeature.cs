/*
 * Provides the line-switch enabled flag and level settings on top of the script base. The enabled
 * state is read from memory bank 4 into a one-column Enabled table. Enabled state and levels are
 * written as command entries. The public read and write methods clear the table and queue a
 * protected command, which subclasses override to change how the device is addressed.
 */
using CommLayer;
using CommLayerInterface;
using FeatureGenerics;
using System.Collections.Generic;
using Utility;

internal class LineSwitchFeature : LineSwitchScript
{
  public LineSwitchFeature(ICommunicationManager commManager)
    : base(commManager)
  {
    System.Data.DataTable dataTable = new System.Data.DataTable(FeatureSet.LineSwitch.Enabled);
    dataTable.Columns.Add(FeatureSet.LineSwitch.Enabled, typeof(bool));
    FeatureData.Add(FeatureSet.LineSwitch.Enabled, dataTable);
  }

  /// <summary>
  /// Claims no memory banks. FadeFeature overrides this to report bank 9.
  /// </summary>
  public override List<ushort> UsedMemoryBanks()
  {
    return new List<ushort>();
  }

  internal void ReadEnabledState(NetworkLayout.NetworkNode node)
  {
    FeatureData[FeatureSet.LineSwitch.Enabled].Clear();
    QueueAction(() => this.ReadEnabledCommand(node), FeatureSet.LineSwitch.Enabled, ReadWriteStatus.Read, node);
  }

  internal void WriteEnabledState(bool enabled, NetworkLayout.NetworkNode node)
  {
    FeatureData[FeatureSet.LineSwitch.Enabled].Clear();
    QueueAction(() => this.WriteEnabledCommand(enabled, node), FeatureSet.LineSwitch.Enabled, ReadWriteStatus.Write, node);
  }

  protected override void SendLevelCommand(int activeLevel, int inactiveLevel, int polarity, NetworkLayout.NetworkNode node)
  {
    // Each level is split into a high and a low 7-bit byte, with polarity placed between the
    // inactive and active levels. For example, a level of 1000 gives 7 and 104.
    byte[] data = new byte[12]
    {
      (byte) (inactiveLevel >> 7 & sbyte.MaxValue),
      (byte) (inactiveLevel & sbyte.MaxValue),
      (byte) polarity,
      (byte) (activeLevel >> 7 & sbyte.MaxValue),
      (byte) (activeLevel & sbyte.MaxValue),
      0,
      0,
      0,
      0,
      0,
      0,
      0
    };
    WriteCommandEntry(900, 127, data, node, true);
  }

  protected virtual void ReadEnabledCommand(NetworkLayout.NetworkNode node)
  {
    ReadMemoryBank(4, 97, 1, OnEnabledReceived, node);
  }

  protected virtual void WriteEnabledCommand(bool enabled, NetworkLayout.NetworkNode node)
  {
    // The payload is the flag as 0 or 1, followed by a fixed 8.
    WriteCommandEntry(900, 2, new byte[2]
    {
      enabled ? (byte) 1 : (byte) 0,
      8
    }, node, true);
  }

  protected virtual void OnEnabledReceived(CommunicationMessage message)
  {
    // Only bit 0 of the returned byte sets the flag, so a byte of 0x02 reads as disabled.
    bool enabled = (message.Data[0] & 1) > 0;
    AddEnabledRow(enabled);
  }

  protected void AddEnabledRow(bool enabled)
  {
    FeatureData[FeatureSet.LineSwitch.Enabled].Rows.Add(enabled);
  }
}
