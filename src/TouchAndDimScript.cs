/*
 * A base class for TouchAndDim device scripts that queues brown-out reads and writes for a node.
 * Received values are cached in a one-column int table under the brown-out item name. Subclasses
 * supply the actual ReadBrownOutLevel and OnBrownOutWrite and store results through
 * CacheBrownOutValue.
 */
using System;
using System.Linq;
using System.Data;
using NetworkLayout;
using FeatureGenerics;
using FeatureGenerics.Scripts;
using CommLayer;
using Utility;
using CommLayerInterface;

abstract class TouchAndDimScript : FeatureScript
{
    private const int LastKnownBrownOutLevel = 4;

    /// <summary>
    /// Read the brown out level from the node
    /// </summary>
    protected abstract void ReadBrownOutLevel(NetworkNode node);

    /// <summary>
    /// Write the brown out level to the node
    /// </summary>
    protected abstract void OnBrownOutWrite(int brownOutLevel, NetworkNode node);

    internal TouchAndDimScript(ICommunicationManager commManager)
        : base(commManager)
    {
        // The table and its column are named after the item, matching the column the data handler
        // reads the value from.
        DataTable brownOutLevelFormatTable = new DataTable(FeatureSet.TouchAndDim.BrownOutLevel);
        brownOutLevelFormatTable.Columns.Add(FeatureSet.TouchAndDim.BrownOutLevel, typeof(int));
        FeatureData.Add(FeatureSet.TouchAndDim.BrownOutLevel, brownOutLevelFormatTable);
    }

    internal void QueueBrownOutRead(NetworkNode node)
    {
        // Clearing first leaves only the new value in the table once the read caches it, so
        // Rows[0] is not stale.
        FeatureData[FeatureSet.TouchAndDim.BrownOutLevel].Clear();
        QueueAction(delegate() { ReadBrownOutLevel(node); }, FeatureSet.TouchAndDim.BrownOutLevel, ReadWriteStatus.DataRequest, node);
    }

    internal void QueueBrownOutWrite(int brownOutLevel, NetworkNode node)
    {
        // The allowed range is 0..4 inclusive, e.g. 5 or -1 throws before the table is cleared or
        // anything is queued.
        if (brownOutLevel > LastKnownBrownOutLevel || brownOutLevel < 0)
        {
            throw new ArgumentException(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange,
                FeatureSet.TouchAndDim.BrownOutLevel,
                LastKnownBrownOutLevel));
        }
        FeatureData[FeatureSet.TouchAndDim.BrownOutLevel].Clear();
        QueueAction(delegate() { OnBrownOutWrite(brownOutLevel, node); }, FeatureSet.TouchAndDim.BrownOutLevel, ReadWriteStatus.DataTransfer, node);
    }

    protected void CacheBrownOutValue(int brownOutLevel)
    {
        // Appends a row, so reads and writes clear the table first to keep one value.
        FeatureData[FeatureSet.TouchAndDim.BrownOutLevel].Rows.Add(brownOutLevel);
    }
}
