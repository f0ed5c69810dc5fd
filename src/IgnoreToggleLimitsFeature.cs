/*
 * Adds the ignore-toggle-limits flag on top of the brown-out level. The flag is read as one byte
 * at address 0x05 of the feature memory bank. By default it is written as command 0x78 in the
 * controls command bank, and a subclass can override that write. Request and write methods clear
 * the flag's table and queue the work, and the read callback appends the result as a row.
 */
using System;
using System.Data;
using CommLayer.v0_1.Commands;
using CommLayerInterface;
using NetworkLayout;
using Utility;

internal class IgnoreToggleLimitsFeature : BrownOutLevelFeature
{
    protected const byte TOUCH_AND_DIM_IGNORE_TOGGLE_LIMITS_CMD = 0x78;

    protected const byte IGNORE_TOGGLE_LIMITS_LEVEL_ADDR = 0x05;

    public IgnoreToggleLimitsFeature(CommLayer.ICommunicationManager commManager)
        : base(commManager)
    {
        // Registered under its own key so that the request, the write and the read callback below
        // all reach the same table.
        DataTable ignoreToggleLimitsTable = new DataTable(FeatureSet.TouchAndDim.IgnoreToggleLimits);
        ignoreToggleLimitsTable.Columns.Add(FeatureSet.TouchAndDim.IgnoreToggleLimits, typeof(bool));
        FeatureData.Add(FeatureSet.TouchAndDim.IgnoreToggleLimits, ignoreToggleLimitsTable);
    }

    internal void ReadIgnoreToggleLimits(NetworkNode node)
    {
        ReadMemoryBank(FEATURE_MB, IGNORE_TOGGLE_LIMITS_LEVEL_ADDR, 0x01, OnIgnoreToggleLimitsRead, node);
    }

    internal void RequestIgnoreToggleLimits(NetworkNode node)
    {
        Action getIgnoreToggleLimits = () => ReadIgnoreToggleLimits(node);
        FeatureData[FeatureSet.TouchAndDim.IgnoreToggleLimits].Clear();
        QueueAction(getIgnoreToggleLimits, FeatureSet.TouchAndDim.IgnoreToggleLimits, ReadWriteStatus.ReadStarted, node);
    }

    internal void WriteIgnoreToggleLimits(bool ignoreToggleLimits, NetworkNode node)
    {
        DataTable ignoreToggleLimitsData = FeatureData[FeatureSet.TouchAndDim.IgnoreToggleLimits];
        Action setIgnoreToggleLimits = () => WriteIgnoreToggleLimitsCommand(ignoreToggleLimits, node);
        // Any row left from an earlier read is gone while the write is pending.
        ignoreToggleLimitsData.Clear();
        QueueAction(setIgnoreToggleLimits, FeatureSet.TouchAndDim.IgnoreToggleLimits, ReadWriteStatus.WriteStarted, node);
    }

    protected virtual void WriteIgnoreToggleLimitsCommand(bool ignoreToggleLimits, NetworkNode node)
    {
        byte[] writeData = new byte[1];
        // True becomes 1 and false becomes 0.
        writeData[0] = Convert.ToByte(ignoreToggleLimits);
        WriteCommandEntry(CONTROLS_CMD_MB, TOUCH_AND_DIM_IGNORE_TOGGLE_LIMITS_CMD, writeData, node, true);
    }

    protected void OnIgnoreToggleLimitsRead(CommLayerInterface.CommunicationMessage message)
    {
        // Any nonzero byte counts as true.
        AddIgnoreToggleLimitsRow(Convert.ToBoolean(message.Data[0]));
    }

    protected void AddIgnoreToggleLimitsRow(bool ignoreToggleLimits)
    {
        DataRowCollection ignoreToggleLimitsRows = FeatureData[FeatureSet.TouchAndDim.IgnoreToggleLimits].Rows;
        ignoreToggleLimitsRows.Add(ignoreToggleLimits);
    }
}
