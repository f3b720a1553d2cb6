/*
 * Redirects the line-switch level, fade and enabled settings to direct access on memory bank 9
 * instead of command entries. Each write override unlocks bank 9, writes its fields at fixed
 * addresses and locks the bank again. Reads go straight to the bank and pass their replies to
 * callbacks that add rows to the feature's data tables.
 */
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
    // Every write method here uses the same unlock, write, lock sequence on bank 9, and new writes
    // should stay inside that bracket.
    UnlockMemoryBank(9, node);
    // The int level is cast to ushort, which keeps only its low 16 bits, so a level of 70000 is
    // written as 4464.
    WriteMemoryBank(9, 4, Conversion.ToBigEndianByteArray((ushort) activeLevel), node);
    WriteMemoryBank(9, 8, Conversion.ToBigEndianByteArray((ushort) inactiveLevel), node);
    WriteMemoryBank(9, 7, new byte[1]
    {
      (byte) polarity
    }, node);
    LockMemoryBank(9, node);
  }

  protected override void SendFadeCommand(int fadeOnTime, int switchOffDelayTime, int fadeOffTime, NetworkLayout.NetworkNode node)
  {
    UnlockMemoryBank(9, node);
    WriteMemoryBank(9, 22, new byte[1]
    {
      (byte) fadeOnTime
    }, node);
    // Splits the delay into two 7-bit bytes, high part first. For example, 300 gives 2 and 44,
    // which FadeFeature.OnFadeReceived rebuilds as (2 << 7) + 44.
    WriteMemoryBank(9, 23, new byte[2]
    {
      (byte) (switchOffDelayTime >> 7 & sbyte.MaxValue),
      (byte) (switchOffDelayTime & sbyte.MaxValue)
    }, node);
    WriteMemoryBank(9, 24, new byte[1]
    {
      (byte) fadeOffTime
    }, node);
    LockMemoryBank(9, node);
  }

  protected override void WriteEnabledCommand(bool enabled, NetworkLayout.NetworkNode node)
  {
    UnlockMemoryBank(9, node);
    WriteMemoryBank(9, 25, new byte[1]
    {
      Conversion.ToByte(enabled)
    }, node);
    LockMemoryBank(9, node);
  }

  protected override void ReadEnabledCommand(NetworkLayout.NetworkNode node)
  {
    ReadMemoryBank(9, 25, 1, OnEnabledReceived, node);
  }

  protected override void ReadMinDimLevelCommand(NetworkLayout.NetworkNode node)
  {
    ReadMemoryBank((ushort) ConstantTable.Get(26), 4, 1, OnMinDimLevelReceived, node);
  }

  protected override void OnEnabledReceived(CommunicationMessage message)
  {
    // Any nonzero byte counts as enabled here. The base class tests only bit 0.
    bool enabled = Convert.ToBoolean(message.Data[0]);
    AddEnabledRow(enabled);
  }

  protected void OnMinDimLevelReceived(CommunicationMessage message)
  {
    AddMinDimLevelRow(message.Data[0]);
  }
}
