// Stand-in for the host framework's communication layer and for the driver nodes on the bus:
// a bus that keeps, for each node, memory banks of bytes and the command entries it received.
using System;
using System.Collections.Generic;
using CommLayer.v0_1.Commands;
using NetworkLayout;

namespace CommLayer
{
    /// <summary>
    /// What every script talks to a node through.
    /// </summary>
    public interface ICommunicationManager
    {
        byte[] ReadMemoryBank(NetworkNode node, ushort memoryBank, int address, int length);

        void WriteMemoryBank(NetworkNode node, ushort memoryBank, int address, byte[] data);

        void UnlockMemoryBank(NetworkNode node, ushort memoryBank);

        void LockMemoryBank(NetworkNode node, ushort memoryBank);

        void WriteCommandEntry(NetworkNode node, ushort commandBank, byte command, byte[] data);
    }

    /// <summary>
    /// The stand-in bus. Memory banks start zeroed and locked; a write to a locked bank leaves it
    /// unchanged; command entries are recorded in order and not acted on.
    /// </summary>
    public class StandInBus : ICommunicationManager
    {
        private const int MemoryBankSize = 256;

        private readonly Dictionary<(NetworkNode, ushort), byte[]> memoryBanks = new Dictionary<(NetworkNode, ushort), byte[]>();
        private readonly HashSet<(NetworkNode, ushort)> unlockedBanks = new HashSet<(NetworkNode, ushort)>();

        public List<CommandEntry> CommandEntries { get; } = new List<CommandEntry>();

        /// <summary>
        /// The bytes of a node's memory bank, to be set up and looked at directly.
        /// </summary>
        public byte[] GetMemoryBank(NetworkNode node, ushort memoryBank)
        {
            if (!memoryBanks.TryGetValue((node, memoryBank), out byte[] bytes))
            {
                bytes = new byte[MemoryBankSize];
                memoryBanks.Add((node, memoryBank), bytes);
            }
            return bytes;
        }

        public byte[] ReadMemoryBank(NetworkNode node, ushort memoryBank, int address, int length)
        {
            byte[] data = new byte[length];
            Array.Copy(GetMemoryBank(node, memoryBank), address, data, 0, length);
            return data;
        }

        public void WriteMemoryBank(NetworkNode node, ushort memoryBank, int address, byte[] data)
        {
            if (unlockedBanks.Contains((node, memoryBank)))
            {
                Array.Copy(data, 0, GetMemoryBank(node, memoryBank), address, data.Length);
            }
        }

        public void UnlockMemoryBank(NetworkNode node, ushort memoryBank)
        {
            unlockedBanks.Add((node, memoryBank));
        }

        public void LockMemoryBank(NetworkNode node, ushort memoryBank)
        {
            unlockedBanks.Remove((node, memoryBank));
        }

        public void WriteCommandEntry(NetworkNode node, ushort commandBank, byte command, byte[] data)
        {
            CommandEntries.Add(new CommandEntry(node, commandBank, command, data));
        }
    }
}

namespace CommLayer.v0_1.Commands
{
    /// <summary>
    /// One command entry a node received.
    /// </summary>
    public record CommandEntry(NetworkNode Node, ushort MemoryBank, byte Command, byte[] Data);
}

namespace CommLayerInterface
{
    /// <summary>
    /// A reply from a node; Data holds the bytes of a read.
    /// </summary>
    public class CommunicationMessage
    {
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// What a queued script action does: DataRequest and ReadStarted read, DataTransfer and
    /// WriteStarted write.
    /// </summary>
    public enum ReadWriteStatus
    {
        DataRequest,
        ReadStarted,
        DataTransfer,
        WriteStarted,
    }
}

namespace NetworkLayout
{
    /// <summary>
    /// One node on the bus.
    /// </summary>
    public class NetworkNode
    {
    }
}

namespace DeviceLayerInterface
{
    /// <summary>
    /// Handed in by the host; nothing is read from it.
    /// </summary>
    public interface IDeviceProperties
    {
    }

    /// <summary>
    /// Handed in by the host; nothing is read from it.
    /// </summary>
    public interface IFeatures
    {
    }

    /// <summary>
    /// Handed in by the host; nothing is read from it.
    /// </summary>
    public class PrivilegesData
    {
    }
}
