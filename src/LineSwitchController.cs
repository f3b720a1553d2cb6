using System.Data;
using CommLayer;
using CommLayerInterface;
using Utility;

/// <summary>
/// Holds the three Level Two tables for a line switch. Each read clears its table and queues a
/// memory-bank read, and the reply callback adds exactly one row. An empty table therefore means no
/// reply has been stored yet.
/// </summary>
internal class LineSwitchController : ExtendedLineSwitchFeature
{
    /// <summary>
    /// All three Level Two items live in this one bank, at the addresses below.
    /// </summary>
    private static readonly ushort LineSwitchMemoryBank = (ushort)ConstantTable.Get(9);
    private static readonly byte LevelTwoEnabledAddress = (byte)ConstantTable.Get(27);
    private static readonly byte LevelTwoDelayTimeAddress = (byte)ConstantTable.Get(28);
    private static readonly byte LevelTwoValueAddress = (byte)ConstantTable.Get(29);

    internal LineSwitchController(ICommunicationManager commManager) : base(commManager)
    {
        // Each table has a single column named after its item, so the callbacks add rows holding
        // one value.
        DataTable dtLevelTwoEnabled = new DataTable(FeatureSet.LineSwitch.LevelTwoEnabled), dtLevelTwoValue, dtLevelTwoDelayTime;

        FeatureData.Add(FeatureSet.LineSwitch.LevelTwoEnabled, dtLevelTwoEnabled);
        FeatureData.Add(FeatureSet.LineSwitch.LevelTwoValue, dtLevelTwoValue = new DataTable(FeatureSet.LineSwitch.LevelTwoValue));
        FeatureData.Add(FeatureSet.LineSwitch.LevelTwoDelayTime, dtLevelTwoDelayTime = new DataTable(FeatureSet.LineSwitch.LevelTwoDelayTime));

        dtLevelTwoEnabled.Columns.Add(FeatureSet.LineSwitch.LevelTwoEnabled, typeof(bool));
        dtLevelTwoValue.Columns.Add(FeatureSet.LineSwitch.LevelTwoValue, typeof(int));
        dtLevelTwoDelayTime.Columns.Add(FeatureSet.LineSwitch.LevelTwoDelayTime, typeof(int));
    }

    /// <summary>
    /// Clears the stored Level Two feature state and queues its retrieval from the specified line switch
    /// </summary>
    /// <param name="node">The line switch node</param>
    internal void ReadLevelTwoEnabled(NetworkLayout.NetworkNode node)
    {
        FeatureData[FeatureSet.LineSwitch.LevelTwoEnabled].Clear();

        QueueAction(() => BeginGetLineSwitchLevelTwoMode(node), FeatureSet.LineSwitch.LevelTwoEnabled, CommLayerInterface.ReadWriteStatus.Read, node);
    }

    /// <summary>
    /// Sets the Level Two feature state for the specified line switch
    /// </summary>
    /// <param name="enabled">True if the Level Two feature is enabled; False otherwise</param>
    /// <param name="node">The line switch node</param>
    internal void WriteLevelTwoEnabled(bool enabled, NetworkLayout.NetworkNode node)
    {
        // A write also empties the enabled table. A state read earlier is not shown as current
        // until it is read again.
        FeatureData[FeatureSet.LineSwitch.LevelTwoEnabled].Clear();

        QueueAction(() => BeginSetLineSwitchLevelTwoMode(enabled, node), FeatureSet.LineSwitch.LevelTwoEnabled, CommLayerInterface.ReadWriteStatus.Write, node);
    }

    /// <summary>
    /// Clears the stored Level Two delay time and queues its retrieval from the specified line switch
    /// </summary>
    /// <param name="node">The line switch node</param>
    internal void ReadDelayTime(NetworkLayout.NetworkNode node)
    {
        FeatureData[FeatureSet.LineSwitch.LevelTwoDelayTime].Clear();

        QueueAction(() => BeginGetLineSwitchLevelTwoDelayTime(node), FeatureSet.LineSwitch.LevelTwoDelayTime, CommLayerInterface.ReadWriteStatus.Read, node);
    }

    /// <summary>
    /// Clears the stored Level Two value and queues its retrieval from the specified line switch
    /// </summary>
    /// <param name="node">The line switch node</param>
    internal void ReadLevelTwoValue(NetworkLayout.NetworkNode node)
    {
        FeatureData[FeatureSet.LineSwitch.LevelTwoValue].Clear();

        QueueAction(() => BeginGetLineSwitchLevelTwoValue(node), FeatureSet.LineSwitch.LevelTwoValue, CommLayerInterface.ReadWriteStatus.Read, node);
    }

    /// <summary>
    /// Writes the Level Two delay time to the specified line switch
    /// </summary>
    /// <param name="levelTwoDelayTime">The delay time to write</param>
    /// <param name="node">The line switch node</param>
    internal void WriteDelayTime(int levelTwoDelayTime, NetworkLayout.NetworkNode node)
    {
        // Unlike WriteLevelTwoEnabled, this leaves any delay time read earlier in its table.
        QueueAction(() => BeginSetLineSwitchLevelTwoDelayTime(levelTwoDelayTime, node), FeatureSet.LineSwitch.LevelTwoDelayTime, CommLayerInterface.ReadWriteStatus.Write, node);
    }

    /// <summary>
    /// Writes the Level Two value to the specified line switch
    /// </summary>
    /// <param name="levelTwo">The value to write</param>
    /// <param name="node">The line switch node</param>
    internal void WriteLevelTwoValue(int levelTwo, NetworkLayout.NetworkNode node)
    {
        // The stored value table is likewise left as it was.
        QueueAction(() => BeginSetLineSwitchLevelTwoValue(levelTwo, node), FeatureSet.LineSwitch.LevelTwoValue, CommLayerInterface.ReadWriteStatus.Write, node);
    }

    private void BeginGetLineSwitchLevelTwoMode(NetworkLayout.NetworkNode node)
    {
        ReadMemoryBank(LineSwitchMemoryBank, LevelTwoEnabledAddress, 1, FinalizeGetLineSwitchLevelTwoMode, node);
    }

    /// <summary>
    /// Stores the Level Two feature state read from the line switch
    /// </summary>
    /// <param name="message">The received message</param>
    private void FinalizeGetLineSwitchLevelTwoMode(CommLayerInterface.CommunicationMessage message)
    {
        // Only a byte of exactly 1 counts as enabled; 0, 2 or 0xFF all read as disabled.
        bool enabled = message.Data[0] == 1;
        FeatureData[FeatureSet.LineSwitch.LevelTwoEnabled].Rows.Add(enabled);
    }

    private void BeginSetLineSwitchLevelTwoMode(bool enabled, NetworkLayout.NetworkNode node)
    {
        byte[] data = new byte[] { (byte)(enabled ? 1 : 0) };

        // The write has to stay between the unlock and the lock of the bank.
        UnlockMemoryBank(LineSwitchMemoryBank, node);
        WriteMemoryBank(LineSwitchMemoryBank, LevelTwoEnabledAddress, data, node);
        LockMemoryBank(LineSwitchMemoryBank, node);
    }

    private void BeginSetLineSwitchLevelTwoDelayTime(int secondDelayTime, NetworkLayout.NetworkNode node)
    {
        byte[] data = new byte[2];
        // Each byte carries 7 bits, high part first. For example, 300 becomes 2 and 44, and (2 <<
        // 7) + 44 reads back as 300. Only 0 to 16383 round-trip; higher bits are dropped and
        // negative values come back changed.
        data[0] = (byte)(secondDelayTime >> 7 & 0x0000007F);
        data[1] = (byte)(secondDelayTime & 0x0000007F);

        UnlockMemoryBank(LineSwitchMemoryBank, node);
        WriteMemoryBank(LineSwitchMemoryBank, LevelTwoDelayTimeAddress, data, node);
        LockMemoryBank(LineSwitchMemoryBank, node);
    }

    private void BeginSetLineSwitchLevelTwoValue(int levelTwoValue, NetworkLayout.NetworkNode node)
    {
        byte[] data = new byte[2];
        // Same 7-bit split as the delay time, and decoded the same way.
        data[0] = (byte)(levelTwoValue >> 7 & 0x0000007F);
        data[1] = (byte)(levelTwoValue & 0x0000007F);

        UnlockMemoryBank(LineSwitchMemoryBank, node);
        WriteMemoryBank(LineSwitchMemoryBank, LevelTwoValueAddress, data, node);
        LockMemoryBank(LineSwitchMemoryBank, node);
    }

    private void BeginGetLineSwitchLevelTwoDelayTime(NetworkLayout.NetworkNode node)
    {
        // Delay time and value share one callback, which tells them apart by the reply address.
        // The two addresses must therefore differ.
        ReadMemoryBank(LineSwitchMemoryBank, LevelTwoDelayTimeAddress, 2, FinalizeGetLineSwitchLevelTwoDelayTimeOrValue, node);
    }

    private void BeginGetLineSwitchLevelTwoValue(NetworkLayout.NetworkNode node)
    {
        ReadMemoryBank(LineSwitchMemoryBank, LevelTwoValueAddress, 2, FinalizeGetLineSwitchLevelTwoDelayTimeOrValue, node);
    }

    /// <summary>
    /// Stores the Level Two delay time or value read from the line switch
    /// </summary>
    /// <param name="message">The received message</param>
    private void FinalizeGetLineSwitchLevelTwoDelayTimeOrValue(CommLayerInterface.CommunicationMessage message)
    {
        // A reply from any other address adds nothing and leaves both tables empty.
        if (message.Addr == LevelTwoDelayTimeAddress)
        {
            // Reverses the 7-bit split: bytes 2 and 44 give 300.
            int delayTime = (message.Data[0] << 7) + message.Data[1];

            FeatureData[FeatureSet.LineSwitch.LevelTwoDelayTime].Rows.Add(delayTime);
        }
        else if (message.Addr == LevelTwoValueAddress)
        {
            int level = (message.Data[0] << 7) + message.Data[1];

            FeatureData[FeatureSet.LineSwitch.LevelTwoValue].Rows.Add(level);
        }
    }
}
