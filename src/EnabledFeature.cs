/*
 * Adds an enabled flag, stored as one byte at address 0x06 of the feature memory bank, and
 * replaces both inherited writes (brown-out level and ignore toggle limits) with direct memory
 * writes. Request and write methods clear the flag's table and queue the real read or write
 * through QueueAction. The read callback then appends the result as a row.
 */
using System;
using System.Data;
using CommLayer.v0_1.Commands;
using CommLayerInterface;
using NetworkLayout;
using Utility;

internal class EnabledFeature : IgnoreToggleLimitsFeature
{
    private const byte ENABLED_ADDR = 0x06;

    public EnabledFeature(CommLayer.ICommunicationManager commManager)
        : base(commManager)
    {
        DataTable enableTable = new DataTable(FeatureSet.TouchAndDim.IgnoreToggleLimits);
        enableTable.Columns.Add(FeatureSet.TouchAndDim.Enabled, typeof(bool));
        FeatureData.Add(FeatureSet.TouchAndDim.Enabled, enableTable);
    }

    protected void ReadEnabled(NetworkNode node)
    {
        ReadMemoryBank(FEATURE_MB, ENABLED_ADDR, 0x01, OnEnabledRead, node);
    }

    internal void RequestEnabled(NetworkNode node)
    {
        Action getEnable = () => ReadEnabled(node);
        // Clearing before queueing means the table holds no stale row until the queued read
        // answers.
        FeatureData[FeatureSet.TouchAndDim.Enabled].Clear();
        QueueAction(getEnable, FeatureSet.TouchAndDim.Enabled, ReadWriteStatus.ReadStarted, node);
    }

    internal void WriteEnabled(bool enabled, NetworkNode node)
    {
        Action setEnableAction = () => WriteEnabledCommand(enabled, node);
        FeatureData[FeatureSet.TouchAndDim.Enabled].Clear();
        QueueAction(setEnableAction, FeatureSet.TouchAndDim.Enabled, ReadWriteStatus.WriteStarted, node);
    }

    protected void OnEnabledRead(CommLayerInterface.CommunicationMessage message)
    {
        // Any nonzero byte reads as true, so 0x02 gives true and 0x00 gives false.
        AddEnabledRow(Convert.ToBoolean(message.Data[0]));
    }

    protected void AddEnabledRow(bool enabled)
    {
        DataRowCollection enableRows = FeatureData[FeatureSet.TouchAndDim.Enabled].Rows;
        enableRows.Add(enabled);
    }

    protected void WriteEnabledCommand(bool enabled, NetworkNode node)
    {
        // The bank is unlocked before the write and locked again after it, and the two overrides
        // below use the same unlock, write, lock order.
        UnlockMemoryBank(FEATURE_MB, node);
        WriteMemoryBank(FEATURE_MB, ENABLED_ADDR, new byte[] { Convert.ToByte(enabled) }, node);
        LockMemoryBank(FEATURE_MB, node);
    }

    protected override void WriteIgnoreToggleLimitsCommand(bool ignoreToggleLimits, NetworkNode node)
    {
        UnlockMemoryBank(FEATURE_MB, node);
        WriteMemoryBank(FEATURE_MB, IGNORE_TOGGLE_LIMITS_LEVEL_ADDR, new byte[] { Convert.ToByte(ignoreToggleLimits) }, node);
        LockMemoryBank(FEATURE_MB, node);
    }

    protected override void OnBrownOutWrite(int brownOutLevel, NetworkNode node)
    {
        UnlockMemoryBank(FEATURE_MB, node);
        // Convert.ToByte throws OverflowException for a level outside 0 to 255, for example 300.
        WriteMemoryBank(FEATURE_MB, BROWN_OUT_LEVEL_ADDR, new byte[] { Convert.ToByte(brownOutLevel) }, node);
        LockMemoryBank(FEATURE_MB, node);
    }
}
