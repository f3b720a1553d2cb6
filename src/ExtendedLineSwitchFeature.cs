using CommLayer;
using CommLayerInterface;
using NetworkLayout;
using System;
using Utility;

internal class ExtendedLineSwitchFeature : FadeFeature
{
  internal ExtendedLineSwitchFeature(ICommunicationManager commManager)
    : base(commManager)
  {
  }

  protected override void SendLevelCommand(int activeLevel, int inactiveLevel, int polarity, NetworkLayout.NetworkNode node)
  {
    UnlockMemoryBank((ushort) 9, node);
    WriteMemoryBank((ushort) 9, (byte) 4, Conversion.ToBigEndianByteArray((ushort) activeLevel), node);
    WriteMemoryBank((ushort) 9, (byte) 8, Conversion.ToBigEndianByteArray((ushort) inactiveLevel), node);
    WriteMemoryBank((ushort) 9, (byte) 7, new byte[1]
    {
      (byte) polarity
    }, node);
    LockMemoryBank((ushort) 9, node);
  }

  protected override void SendFadeCommand(int fadeOnTime, int switchOffDelayTime, int fadeOffTime, NetworkLayout.NetworkNode node)
  {
    UnlockMemoryBank((ushort) 9, node);
    WriteMemoryBank((ushort) 9, (byte) 22, new byte[1]
    {
      (byte) fadeOnTime
    }, node);
    WriteMemoryBank((ushort) 9, (byte) 23, new byte[2]
    {
      (byte) (switchOffDelayTime >> 7 & (int) sbyte.MaxValue),
      (byte) ((uint) switchOffDelayTime & (uint) sbyte.MaxValue)
    }, node);
    WriteMemoryBank((ushort) 9, (byte) 24, new byte[1]
    {
      (byte) fadeOffTime
    }, node);
    LockMemoryBank((ushort) 9, node);
  }

  protected override void WriteEnabledCommand(bool enabled, NetworkLayout.NetworkNode node)
  {
    UnlockMemoryBank((ushort) 9, node);
    WriteMemoryBank((ushort) 9, (byte) 25, new byte[1]
    {
      Conversion.ToByte(enabled)
    }, node);
    LockMemoryBank((ushort) 9, node);
  }

  protected override void ReadEnabledCommand(NetworkLayout.NetworkNode node)
  {
    ReadMemoryBank((ushort) 9, (byte) 25, (byte) 1, new Action<CommunicationMessage>(OnEnabledReceived), node);
  }

  protected override void ReadMinDimLevelCommand(NetworkLayout.NetworkNode node)
  {
    ReadMemoryBank((ushort) ConstantTable.Get(26), (byte) 4, (byte) 1, new Action<CommunicationMessage>(OnMinDimLevelReceived), node);
  }

  protected override void OnEnabledReceived(CommunicationMessage message)
  {
    bool enabled = Convert.ToBoolean(message.Data[0]);
    AddEnabledRow(enabled);
  }

  protected void OnMinDimLevelReceived(CommunicationMessage message)
  {
    AddMinDimLevelRow((int) message.Data[0]);
  }
}
