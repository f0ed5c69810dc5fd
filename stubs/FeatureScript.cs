// Stand-in for the host framework's script base: the node I/O a feature script queues, done
// through the ICommunicationManager.
using System;
using System.Collections.Generic;
using System.Data;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;

namespace FeatureGenerics.Scripts
{
    /// <summary>
    /// Queues a feature's node actions and keeps what they read, a table per item.
    /// </summary>
    public abstract class FeatureScript
    {
        private readonly ICommunicationManager commManager;
        private readonly Queue<(Action Action, string ItemName, ReadWriteStatus Status)> queuedActions = new Queue<(Action, string, ReadWriteStatus)>();

        protected FeatureScript(ICommunicationManager commManager)
        {
            this.commManager = commManager;
        }

        protected Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();

        public DataTable GetData(string itemName)
        {
            return FeatureData[itemName];
        }

        public abstract List<ushort> UsedMemoryBanks();

        protected void QueueAction(Action action, string itemName, ReadWriteStatus status, NetworkNode node)
        {
            queuedActions.Enqueue((action, itemName, status));
        }

        /// <summary>
        /// Runs the queued actions in order; after each read, tells which item was read.
        /// </summary>
        internal void RunQueuedActions(Action<string> itemRead)
        {
            while (queuedActions.Count > 0)
            {
                var queued = queuedActions.Dequeue();
                queued.Action();
                if (queued.Status == ReadWriteStatus.DataRequest || queued.Status == ReadWriteStatus.ReadStarted)
                {
                    itemRead(queued.ItemName);
                }
            }
        }

        protected void ReadMemoryBank(ushort memoryBank, int address, int length, Action<CommunicationMessage> onRead, NetworkNode node)
        {
            onRead(new CommunicationMessage { Data = commManager.ReadMemoryBank(node, memoryBank, address, length) });
        }

        protected void WriteMemoryBank(ushort memoryBank, int address, byte[] data, NetworkNode node)
        {
            commManager.WriteMemoryBank(node, memoryBank, address, data);
        }

        protected void UnlockMemoryBank(ushort memoryBank, NetworkNode node)
        {
            commManager.UnlockMemoryBank(node, memoryBank);
        }

        protected void LockMemoryBank(ushort memoryBank, NetworkNode node)
        {
            commManager.LockMemoryBank(node, memoryBank);
        }

        /// <summary>
        /// Sends a command entry to the node's command bank; the stand-in bus does not use confirm.
        /// </summary>
        protected void WriteCommandEntry(ushort commandBank, byte command, byte[] data, NetworkNode node, bool confirm)
        {
            commManager.WriteCommandEntry(node, commandBank, command, data);
        }
    }
}
