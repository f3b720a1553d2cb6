/*
 * Adds fade timing to the line-switch feature, using three values: a fade-on time, a switch-off
 * delay and a fade-off time. Writes are validated, then queued as one 12-byte command entry. Reads
 * go to memory bank 9 and fill a FadeValues data table. A read issues three separate bank reads
 * whose replies share one callback. That callback keeps the first two values in fields and adds a
 * row only when the third arrives, so the replies must come back in the order the reads are sent.
 */
using CommLayer;
using CommLayerInterface;
using FeatureGenerics;
using NetworkLayout;
using System;
using System.Collections.Generic;
using System.Data;
using Utility;

internal class FadeFeature : LineSwitchFeature
{
  private int _fadeOnTime;
  private int _switchOffDelayTime;
  private int _fadeOffTime;

  public FadeFeature(ICommunicationManager commManager)
    : base(commManager)
  {
    // There is one column per fade value, in the same order that AddFadeRow passes them.
    System.Data.DataTable dataTable = new System.Data.DataTable(FeatureSet.LineSwitch.FadeValues);
    dataTable.Columns.Add("fadeOnTime", typeof(int));
    dataTable.Columns.Add("switchOffDelayTime", typeof(int));
    dataTable.Columns.Add("fadeOffTime", typeof(int));
    FeatureData.Add(FeatureSet.LineSwitch.FadeValues, dataTable);
  }

  public override List<ushort> UsedMemoryBanks()
  {
    return new List<ushort>()
    {
      9
    };
  }

  internal void ReadFadeValues(NetworkLayout.NetworkNode node)
  {
    // Clearing before the read is queued means the table ends up holding only the row from this
    // read.
    FeatureData[FeatureSet.LineSwitch.FadeValues].Clear();
    QueueAction(() => this.ReadFadeCommand(node), FeatureSet.LineSwitch.FadeValues, ReadWriteStatus.Read, node);
  }

  internal void WriteFadeValues(int fadeOnTime, int switchOffDelayTime, int fadeOffTime, NetworkLayout.NetworkNode node)
  {
    // Range checks run before anything is queued, so a bad value throws at once and nothing is
    // sent. The delay limit of 16383 is the largest value that two 7-bit bytes can hold.
    if (fadeOnTime < 0 || fadeOnTime > byte.MaxValue)
      throw new ArgumentException(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange, "fadeOnTime", "0, 255"));
    if (switchOffDelayTime < 0 || switchOffDelayTime > 16383)
      throw new ArgumentException(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange, "switchOffDelayTime", "0 - 16383"));
    if (fadeOffTime < 0 || fadeOffTime > byte.MaxValue)
      throw new ArgumentException(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange, "fadeOffTime", "0, 255"));
    QueueAction(() => this.SendFadeCommand(fadeOnTime, switchOffDelayTime, fadeOffTime, node), FeatureSet.LineSwitch.FadeValues, ReadWriteStatus.Write, node);
  }

  protected virtual void SendFadeCommand(int fadeOnTime, int switchOffDelayTime, int fadeOffTime, NetworkLayout.NetworkNode node)
  {
    // The payload order differs from the bank layout. It holds the fade-off time first, then the
    // delay as high and low 7-bit parts, then the fade-on time, a fixed 1 and zero padding.
    byte[] data = new byte[12]
    {
      (byte) fadeOffTime,
      (byte) (switchOffDelayTime >> 7 & sbyte.MaxValue),
      (byte) (switchOffDelayTime & sbyte.MaxValue),
      (byte) fadeOnTime,
      1,
      0,
      0,
      0,
      0,
      0,
      0,
      0
    };
    WriteCommandEntry(900, 86, data, node, true);
  }

  private void ReadFadeCommand(NetworkLayout.NetworkNode node)
  {
    ReadMemoryBank(9, 22, 1, OnFadeReceived, node);
    ReadMemoryBank(9, 23, 2, OnFadeReceived, node);
    ReadMemoryBank(9, 24, 1, OnFadeReceived, node);
  }

  private void OnFadeReceived(CommunicationMessage message)
  {
    switch (message.Addr)
    {
      case 22:
        _fadeOnTime = message.Data[0];
        break;
      case 23:
        // Rebuilds the 14-bit delay from its two 7-bit parts. For example, bytes 2 and 44 give
        // 300.
        _switchOffDelayTime = (message.Data[0] << 7) + message.Data[1];
        break;
      case 24:
        _fadeOffTime = message.Data[0];
        // Address 24 is read last, so only here are all three fields set. A reply from any other
        // address adds no row.
        AddFadeRow(_fadeOnTime, _switchOffDelayTime, _fadeOffTime);
        break;
    }
  }

  private void AddFadeRow(int fadeOnTime, int switchOffDelayTime, int fadeOffTime)
  {
    FeatureData[FeatureSet.LineSwitch.FadeValues].Rows.Add(fadeOnTime, switchOffDelayTime, fadeOffTime);
  }
}
