// Stand-in for the host's FeatureGenerics.Scripts: the base of a feature's device-access script.
// It runs each queued action against the device at once, instead of on the host's queue.
using System;
using System.Collections.Generic;
using System.Data;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;

namespace FeatureGenerics.Scripts
{
    public abstract class FeatureScript
    {
        public const string ScriptId_ReadValues2 = "ReadValues2";
        public const string ScriptId_WriteValues2 = "WriteValues2";
        public const string ScriptId_TimeSetup2 = "TimeSetup2";
        public const string ScriptId_TimeCheck2 = "TimeCheck2";
        public const string ScriptId_Fade = "Fade";

        private readonly ICommunicationManager _commManager;

        protected FeatureScript(ICommunicationManager commManager)
        {
            _commManager = commManager;
        }

        /// <summary>
        /// Raised with the name of the data that a read filled.
        /// </summary>
        public event Action<string> FeatureDataReceived;

        /// <summary>
        /// True when the device refused a request of the last action.
        /// </summary>
        public bool ActionFailed { get; private set; }

        protected Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();

        public abstract List<ushort> UsedMemoryBanks();

        public DataTable GetData(string featureName)
        {
            return FeatureData[featureName];
        }

        protected void QueueAction(Action action, string featureName, ReadWriteStatus status, NetworkNode node)
        {
            ActionFailed = false;
            action();
            if (!ActionFailed && (status == ReadWriteStatus.Read || status == ReadWriteStatus.Get) && FeatureData[featureName].Rows.Count > 0)
            {
                FeatureDataReceived?.Invoke(featureName);
            }
        }

        protected void QueueActionsToExistingSubQueue(List<Action> actions, string featureName, ReadWriteStatus status, NetworkNode node)
        {
            actions.ForEach(action => action());
        }

        protected void SetReadWriteStatus(bool succeeded)
        {
            ActionFailed = !succeeded;
        }

        protected void ReadMemoryBank(ushort bank, byte address, byte length, Action<CommunicationMessage> received, NetworkNode node)
        {
            Receive(_commManager.ReadMemoryBank(node, bank, address, length), received);
        }

        protected void WriteMemoryBank(ushort bank, byte address, byte[] data, NetworkNode node)
        {
            Receive(_commManager.WriteMemoryBank(node, bank, address, data), null);
        }

        protected void UnlockMemoryBank(ushort bank, NetworkNode node)
        {
            Receive(_commManager.SetMemoryBankLock(node, bank, false), null);
        }

        protected void LockMemoryBank(ushort bank, NetworkNode node)
        {
            Receive(_commManager.SetMemoryBankLock(node, bank, true), null);
        }

        protected void WriteCommandEntry(ushort entry, byte command, byte[] data, NetworkNode node, bool waitForResponse)
        {
            Receive(_commManager.WriteCommandEntry(node, entry, command, data), null);
        }

        protected void ReadCommand(byte command, Action<CommunicationMessage> received, NetworkNode node)
        {
            Receive(_commManager.SendDaliCommand(node, command), received);
        }

        /// <summary>
        /// A refused request fails the action; answers to DALI commands reach the script even then.
        /// </summary>
        private void Receive(CommunicationMessage message, Action<CommunicationMessage> received)
        {
            if (message.Result != Result.Success)
            {
                ActionFailed = true;
            }

            if (message.Result == Result.Success || message.Type == MessageType.Response)
            {
                received?.Invoke(message);
            }
        }
    }
}
