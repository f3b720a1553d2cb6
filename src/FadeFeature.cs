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
      (ushort)9
    };
  }

  internal void ReadFadeValues(NetworkLayout.NetworkNode node)
  {
    FeatureData[FeatureSet.LineSwitch.FadeValues].Clear();
    QueueAction(() => this.ReadFadeCommand(node), FeatureSet.LineSwitch.FadeValues, ReadWriteStatus.Read, node);
  }

  internal void WriteFadeValues(int fadeOnTime, int switchOffDelayTime, int fadeOffTime, NetworkLayout.NetworkNode node)
  {
    if (fadeOnTime < 0 || fadeOnTime > (int) byte.MaxValue)
      throw new ArgumentException(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange, (object) "fadeOnTime", (object) "0, 255"));
    if (switchOffDelayTime < 0 || switchOffDelayTime > (int) ushort.MaxValue)
      throw new ArgumentException(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange, (object) "switchOffDelayTime", (object) "0 - 65535"));
    if (fadeOffTime < 0 || fadeOffTime > (int) byte.MaxValue)
      throw new ArgumentException(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange, (object) "fadeOffTime", (object) "0, 255"));
    QueueAction(() => this.SendFadeCommand(fadeOnTime, switchOffDelayTime, fadeOffTime, node), FeatureSet.LineSwitch.FadeValues, ReadWriteStatus.Write, node);
  }

  protected virtual void SendFadeCommand(int fadeOnTime, int switchOffDelayTime, int fadeOffTime, NetworkLayout.NetworkNode node)
  {
    byte[] data = new byte[12]
    {
      (byte) fadeOffTime,
      (byte) (switchOffDelayTime >> 7 & (int) sbyte.MaxValue),
      (byte) ((uint) switchOffDelayTime & (uint) sbyte.MaxValue),
      (byte) fadeOnTime,
      (byte) 1,
      (byte) 0,
      (byte) 0,
      (byte) 0,
      (byte) 0,
      (byte) 0,
      (byte) 0,
      (byte) 0
    };
    WriteCommandEntry((ushort) 900, (byte) 86, data, node, true);
  }

  private void ReadFadeCommand(NetworkLayout.NetworkNode node)
  {
    ReadMemoryBank((ushort) 9, (byte) 22, (byte) 1, new Action<CommunicationMessage>(OnFadeReceived), node);
    ReadMemoryBank((ushort) 9, (byte) 23, (byte) 2, new Action<CommunicationMessage>(OnFadeReceived), node);
    ReadMemoryBank((ushort) 9, (byte) 24, (byte) 1, new Action<CommunicationMessage>(OnFadeReceived), node);
  }

  private void OnFadeReceived(CommunicationMessage message)
  {
    switch (message.Addr)
    {
      case 22:
        _fadeOnTime = (int) message.Data[0];
        break;
      case 23:
        _switchOffDelayTime = ((int) message.Data[0] << 7) + (int) message.Data[1];
        break;
      case 24:
        _fadeOffTime = (int) message.Data[0];
        AddFadeRow(_fadeOnTime, _switchOffDelayTime, _fadeOffTime);
        break;
    }
  }

  private void AddFadeRow(int fadeOnTime, int switchOffDelayTime, int fadeOffTime)
  {
    FeatureData[FeatureSet.LineSwitch.FadeValues].Rows.Add((object) fadeOnTime, (object) switchOffDelayTime, (object) fadeOffTime);
  }
}
