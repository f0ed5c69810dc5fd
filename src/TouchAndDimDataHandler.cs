/*
 * Moves the TouchAndDim settings between the viewmodel, saved feature files and the device
 * scripts. The brown-out level is stored as a single int, where the value 4 stands for "use last
 * known level". Newer feature versions add more items: IgnoreToggleLimits from version 2 and the
 * Enabled flag from version 3. Loading from a file works on a clone of Model, converting outdated
 * data first, and returns that clone. Device reads and writes are queued through
 * ExecuteReadWriteFunction, and values read back are copied into TempModel by
 * HandleFeatureDataReceived, keyed by item name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using Utility;
using FeatureGenerics.Interfaces;
using System.Data;
using FeatureGenerics.Scripts;
using CommLayerInterface;
using NetworkLayout;
using FeatureTouchAndDim;

/// <summary>
/// The TouchAndDim feature data handler binds all read and write calls
/// together with the necessary logic, mapping of the viewmodel, etc.
/// </summary>
class TouchAndDimDataHandler : FeatureDataHandlerBase, IFileDataHandler
{
    /// <summary>
    /// Brown-out value that means "use last known level" instead of a concrete level; the script
    /// uses the same value as the upper bound of the allowed range 0..4.
    /// </summary>
    private const int LastKnownBrownOutLevel = 4;

    public TouchAndDimDataHandler(TouchAndDimViewModel viewModel)
        : base(viewModel, FeatureSet.TouchAndDim)
    {}

    /// <summary>
    /// The "as" cast yields null if the base model is not TouchAndDim data.
    /// </summary>
    private TouchAndDimViewModelData Model
    {
        get { return base.Model as TouchAndDimViewModelData; }
    }

    private TouchAndDimViewModelData TempModel
    {
        get { return base.TempModel as TouchAndDimViewModelData; }
    }

    /// <summary>
    /// Just call the viewmodel IsValid...
    /// </summary>
    public bool IsDataValidForSaving()
    {
        return Model.IsValid;
    }

    /// <summary>
    /// Get the features current configuration so it can be saved to a file. 
    /// </summary>
    /// <param name="allowSaving">Indicates if the file saving is allowed!
    /// If it is not allowed anymore, the operation must be canceled.</param>
    /// <returns>Return the feature data</returns>
    public FeatureData GetFeatureData(bool allowSaving)
    {
        // An invalid model reports an error and returns null; a valid model with allowSaving false
        // returns FeatureData that has no items.
        if (Model.IsValid)
        {
            FeatureData data = new FeatureData(FeatureId, Model.FeatureIdExtension, Model.FeatureVersion);
            if (allowSaving)
            {
                DataTable settings = new DataTable();
                settings.Columns.Add(FeatureSet.TouchAndDim.BrownOutLevel, typeof(int));
                // When UseLastKnownLevel is true, 4 is saved whatever BrownOutLevel holds;
                // otherwise the level itself is saved, e.g. 2 is saved as 2.
                settings.Rows.Add(Model.UseLastKnownLevel.Value ? LastKnownBrownOutLevel : Model.BrownOutLevel.Value);
                FeatureItemData settingsData = new FeatureItemData() { ItemName = FeatureSet.TouchAndDim.BrownOutLevel, FeatureData = settings };
                data.ItemData.Add(settingsData.ItemName, settingsData);
                // Items are gated by version: a version 1 model saves only the brown-out level,
                // version 2 adds IgnoreToggleLimits, and version 3 adds Enabled. Each item and its
                // column share one name, so SetFeatureData can look them up by the same key.
                if (this.Model.FeatureVersion > 1)
                {
                    DataTable brownOutToggleTable = new DataTable();
                    brownOutToggleTable.Columns.Add(FeatureSet.TouchAndDim.IgnoreToggleLimits, typeof(bool));
                    brownOutToggleTable.Rows.Add(Model.IgnoreToggleLimits.Value);
                    FeatureItemData brownOutToggleData = new FeatureItemData() { ItemName = FeatureSet.TouchAndDim.IgnoreToggleLimits, FeatureData = brownOutToggleTable };
                    data.ItemData.Add(brownOutToggleData.ItemName, brownOutToggleData);
                }
                if (this.Model.FeatureVersion > 2)
                {
                    DataTable runningFeatureFlag = new DataTable();
                    runningFeatureFlag.Columns.Add(FeatureSet.TouchAndDim.Enabled, typeof(bool));
                    runningFeatureFlag.Rows.Add(Model.FeatureEnabled);
                    FeatureItemData runningFeatureFlagData = new FeatureItemData() { ItemName = FeatureSet.TouchAndDim.Enabled, FeatureData = runningFeatureFlag };
                    data.ItemData.Add(runningFeatureFlagData.ItemName, runningFeatureFlagData);
                }
            }
            return data;
        }
        else
        {
            string text = string.Format(FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid, FeatureId);
            InvokeErrorMessage(text);
            return null;
        }
    }

    /// <summary>
    /// Sets the feature configuration with the values from a data object
    /// </summary>
    /// <param name="data">The data object containing the feature values</param>
    public FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
    {
        // The brown-out level item is required for every version, so its absence fails before any
        // conversion is tried.
        if (!(data.ItemData.ContainsKey(FeatureSet.TouchAndDim.BrownOutLevel)))
        {
            string text = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId);
            InvokeErrorMessage(text);
            return null;
        }
        // Data that fails the base validity check for the model's version is passed to the
        // converter. Loading stops only if conversion fails; otherwise it continues with the same
        // data object.
        if (!IsDataValidForUpload(data, this.Model.FeatureVersion))
        {
            if (!ConvertOldVersionsIfApplicable(data, this.Model.FeatureVersion))
            {
                return null;
            }
        }
        // Changes go to a clone, so Model is never modified here; the caller gets the clone, or
        // null on any failure.
        TouchAndDimViewModelData newFeature = this.Model.Clone() as TouchAndDimViewModelData;
        if (!(HasItemsOfModelVersion(data, newFeature)))
        {
            return null;
        }
        // The Enabled item only exists for version 3 and above, so it is read only then, and only
        // if the caller allows it.
        if (allowLoadingEnabled && (newFeature.FeatureVersion > 2))
        {
            DataTable runningFeatureFlag = (data.ItemData[FeatureSet.TouchAndDim.Enabled].FeatureData as DataTable);
            newFeature.FeatureEnabled = (bool)runningFeatureFlag.Rows[0][FeatureSet.TouchAndDim.Enabled];
        }
        if (allowLoadingConfiguration)
        {
            DataTable brownOutLevelTable = (data.ItemData[FeatureSet.TouchAndDim.BrownOutLevel].FeatureData as DataTable);
            int configLevel = (int)brownOutLevelTable.Rows[0][FeatureSet.TouchAndDim.BrownOutLevel];
            // A loaded 4 only sets UseLastKnownLevel and leaves the cloned BrownOutLevel as it
            // was; any other value, e.g. 2, sets BrownOutLevel to 2 and clears the flag.
            if (configLevel == LastKnownBrownOutLevel)
            {
                newFeature.UseLastKnownLevel.Value = true;
            }
            else
            {
                newFeature.BrownOutLevel.Value = configLevel;
                newFeature.UseLastKnownLevel.Value = false;
            }
            if (newFeature.FeatureVersion > 1)
            {
                DataTable brownOutToggleTable = (data.ItemData[FeatureSet.TouchAndDim.IgnoreToggleLimits].FeatureData as DataTable);
                bool configIgnoreToggleLimits = (bool)brownOutToggleTable.Rows[0][FeatureSet.TouchAndDim.IgnoreToggleLimits];
                newFeature.IgnoreToggleLimits.Value = configIgnoreToggleLimits;
            }
        }
        newFeature.Validate();
        return newFeature;
    }

    public override void ReadEnabled()
    {
        // Only scripts implementing EnabledFeature support the enabled flag; for others nothing is
        // queued.
        EnabledFeature script = this.Script as EnabledFeature;
        if (script != null)
        {
            base.ExecuteReadWriteFunction(delegate() { script.RequestEnabled(this.ReadNode); }, FeatureSet.TouchAndDim.Enabled);
        }
    }
    public override void ReadConfiguration()
    {
        IgnoreToggleLimitsFeature touchAndDimScriptV2 = this.Script as IgnoreToggleLimitsFeature;
        // The brown-out read is always queued, and the direct cast throws if the script is not a
        // TouchAndDimScript. IgnoreToggleLimits is read only when the script implements
        // IgnoreToggleLimitsFeature.
        base.ExecuteReadWriteFunction(delegate() { ((TouchAndDimScript)this.Script).QueueBrownOutRead(this.ReadNode); }, FeatureSet.TouchAndDim.BrownOutLevel);
        if (touchAndDimScriptV2 != null)
        {
            base.ExecuteReadWriteFunction(delegate() { touchAndDimScriptV2.RequestIgnoreToggleLimits(this.ReadNode); }, FeatureSet.TouchAndDim.IgnoreToggleLimits);
        }
    }
    public override void WriteEnabled()
    {
        EnabledFeature script = this.Script as EnabledFeature;
        if (script != null)
        {
            base.ExecuteReadWriteFunction(delegate() { script.WriteEnabled(Model.FeatureEnabled, this.WriteNode); }, FeatureSet.TouchAndDim.Enabled);
        }
    }
    public override void WriteConfiguration()
    {
        TouchAndDimScript script = (TouchAndDimScript)this.Script;
        IgnoreToggleLimitsFeature touchAndDimScriptV2 = this.Script as IgnoreToggleLimitsFeature;
        base.ExecuteReadWriteFunction
            (delegate()
            {
                // Sends 4 when UseLastKnownLevel is set; QueueBrownOutWrite throws for any value
                // outside 0..4.
                script.QueueBrownOutWrite((Model.UseLastKnownLevel.Value ?
                                        LastKnownBrownOutLevel :
                                        Model.BrownOutLevel.Value),
                                        this.WriteNode);
            }, FeatureSet.TouchAndDim.BrownOutLevel);
        if (touchAndDimScriptV2 != null)
        {
            base.ExecuteReadWriteFunction(delegate() { touchAndDimScriptV2.WriteIgnoreToggleLimits(Model.IgnoreToggleLimits.Value, this.WriteNode); }, FeatureSet.TouchAndDim.IgnoreToggleLimits);
        }
    }

    /// <summary>
    /// Only the first row of the received table is read. Names other than the three known items are
    /// ignored.
    /// </summary>
    public override void HandleFeatureDataReceived(string featureName)
    {
        if (featureName == FeatureSet.TouchAndDim.BrownOutLevel)
        {
            DataTable loadTable = Script.GetData(featureName);

            int featureValue = loadTable.Rows[0].Field<int>(FeatureSet.TouchAndDim.BrownOutLevel);

            // Uses the same mapping as SetFeatureData: a received 4 keeps the earlier
            // BrownOutLevel and only sets UseLastKnownLevel.
            if (featureValue != LastKnownBrownOutLevel)
            {
                TempModel.BrownOutLevel.Value = featureValue;
            }

            TempModel.UseLastKnownLevel.Value = (featureValue == LastKnownBrownOutLevel);
        }
        else if (featureName == FeatureSet.TouchAndDim.IgnoreToggleLimits)
        {
            DataTable loadTable = Script.GetData(featureName);

            bool active = loadTable.Rows[0].Field<bool>(FeatureSet.TouchAndDim.IgnoreToggleLimits);

            TempModel.IgnoreToggleLimits.Value = active;
        }
        else if (featureName == FeatureSet.TouchAndDim.Enabled)
        {
            DataTable loadTable = Script.GetData(featureName);

            bool featureValue = loadTable.Rows[0].Field<bool>(FeatureSet.TouchAndDim.Enabled);

            TempModel.FeatureEnabled = featureValue;
        }
    }

    /// <summary>
    /// Returns true when a suitable conversion exists and ran without throwing. Any exception is
    /// reported as invalid loaded data and returns false.
    /// </summary>
    private bool ConvertOldVersionsIfApplicable(FeatureData data, int targetVersion)
    {
        //Data is not valid, but it may be in an outdated format
        IFeatureConversion converter = new TouchAndDimConversion();
        if (converter.ConversionPossible(data, targetVersion))
        {
            List<string> errorList = new List<string>();
            try
            {
                converter.ConvertData(data, targetVersion, errorList);
            }
            catch (Exception)
            {
                string text = string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid, data.FeatureId);
                
                InvokeErrorMessage(text);

                return false;
            }
        }
        else
        {
            //No suitable conversion found --> INVALID
            string text = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, data.FeatureId, data.FeatureVersion);
            InvokeErrorMessage(text);

            return false;
        }
        return true;
    }       

    /// <summary>
    /// Checks that the data holds every item the model's version needs, so the later lookups by
    /// item key in SetFeatureData find their entries.
    /// </summary>
    private bool HasItemsOfModelVersion(FeatureData data,TouchAndDimViewModelData tempModelData)
    {
       if (tempModelData.FeatureVersion > 1)
       {
           if (!(data.ItemData.ContainsKey(FeatureSet.TouchAndDim.IgnoreToggleLimits)))
           {
               string text = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId);
               InvokeErrorMessage(text);
               return false;
           }
       }
       if (tempModelData.FeatureVersion > 2)
       {
           if (!(data.ItemData.ContainsKey(FeatureSet.TouchAndDim.Enabled)))
           {
               string text = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId);
               InvokeErrorMessage(text);
               return false;
           }
       }
       return true;
    }


}
