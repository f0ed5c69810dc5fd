/*
 * Upgrades stored touch-and-dim data one version at a time. Each step adds a one-row DataTable
 * item with a default value and raises FeatureVersion. Version 2 adds IgnoreToggleLimits set to
 * false, and version 3 adds Enabled set to true.
 */
using System.Collections.Generic;
using System.Data;

using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.Localization;
using Utility;

class TouchAndDimConversion : IFeatureConversion
{
    #region IFeatureConversion members
    public bool ConversionPossible(FeatureData data, int targetVersion)
    {
        // Only same-version or upgrade targets pass: version 2 data can go to 2 or 3 but not to 1.
        return data.FeatureVersion <= targetVersion;
    }

    public void ConvertData(FeatureData data, int targetVersion, List<string> warnings)
    {
        ConvertToTargetVersion(data, targetVersion);
    }

    private static void ConvertToTargetVersion(FeatureData data, int targetVersion)
    {
        // The checks run in order and read the version each step has just set. Version 1 data with
        // target 3 becomes 2 here, then the next check sees 2 and goes on to 3.
        if (data.FeatureVersion == 1 && targetVersion > 1)
            ConvertToVersion2(data);
        if (data.FeatureVersion == 2 && targetVersion > 2)
            ConvertToVersion3(data);
    }

    private static void ConvertToVersion2(FeatureData data)
    {
        // Repeating the version check keeps a direct call on data of another version from adding
        // the item.
        if (data.FeatureVersion == 1)
        {
            data.FeatureVersion = 2;

            DataTable table = new DataTable();
            table.Columns.Add(FeatureSet.TouchAndDim.IgnoreToggleLimits, typeof(bool));
            // Upgraded data starts with IgnoreToggleLimits false in a single row.
            table.Rows.Add(false);
            FeatureItemData itemInfo = new FeatureItemData()
            {
                ItemName = FeatureSet.TouchAndDim.IgnoreToggleLimits,
                FeatureData = table,
            };
            data.ItemData.Add(itemInfo.ItemName, itemInfo);
        }
    }

    private static void ConvertToVersion3(FeatureData data)
    {
        if (data.FeatureVersion == 2)
        {
            data.FeatureVersion = 3;

            DataTable table = new DataTable();
            table.Columns.Add(FeatureSet.TouchAndDim.Enabled, typeof(bool));
            // Older data gains Enabled with a default of true.
            table.Rows.Add(true);
            FeatureItemData itemInfo = new FeatureItemData()
            {
                ItemName = FeatureSet.TouchAndDim.Enabled,
                FeatureData = table,
            };
            data.ItemData.Add(itemInfo.ItemName, itemInfo);
        }
    }

    #endregion 
}
