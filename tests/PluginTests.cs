/*
 * Calls the touch-and-dim plug-in the way the host does, against a StandInBus with one node. xUnit
 * makes a new instance per test, so each test gets its own plugin, bus, node and error list. Model
 * and Handler build an initialised view model and a data handler whose script matches the model's
 * version and whose read and write node is the same node. Bytes seeded through GetMemoryBank are
 * what a read finds, and CommandEntries and the bank show what a write sent. Texts raised through
 * ErrorMessage gather in errors for the asserts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommLayer;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;
using Xunit;

namespace FeatureTouchAndDim.Tests
{
    /// <summary>
    /// Everything the plug-in does, called as the host calls it, on the stand-in bus.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// The bank whose bytes 4, 5 and 6 these tests seed and check as brown-out level, ignore
        /// toggle limits and enabled.
        /// </summary>
        private const ushort FeatureMemoryBank = 0x6411;
        /// <summary>
        /// Order matters: Handler and ScriptIsPickedByScriptId index this array by version - 1.
        /// </summary>
        private static readonly int[] ScriptIds = { 20867, 20911, 20955 };

        private readonly FeatureTouchAndDim plugin = new FeatureTouchAndDim();
        private readonly StandInBus bus = new StandInBus();
        private readonly NetworkNode node = new NetworkNode();
        /// <summary>
        /// Every handler made by Handler adds its ErrorMessage texts here; tests assert this list
        /// is empty or holds exact formatted texts.
        /// </summary>
        private readonly List<string> errors = new List<string>();

        /// <summary>
        /// GetViewModel alone is not enough: InitializeViewModel gives the defaults, limits and
        /// unit that ViewModelIsInitialisedPerVersion checks.
        /// </summary>
        private TouchAndDimViewModelData Model(int version)
        {
            TouchAndDimViewModelData model = (TouchAndDimViewModelData)plugin.GetViewModel(version);
            plugin.InitializeViewModel(null, model);
            return model;
        }

        /// <summary>
        /// A model set to a fixed brown-out level with ignore toggle limits and enabled on.
        /// </summary>
        private TouchAndDimViewModelData ConfiguredModel(int version, int brownOutLevel)
        {
            // UseLastKnownLevel is turned off so the fixed level, not 4, is what gets written and
            // saved.
            TouchAndDimViewModelData model = Model(version);
            model.BrownOutLevel.Value = brownOutLevel;
            model.UseLastKnownLevel.Value = false;
            model.IgnoreToggleLimits.Value = true;
            model.FeatureEnabled = true;
            return model;
        }

        private FeatureDataHandlerBase Handler(TouchAndDimViewModelData model)
        {
            FeatureDataHandlerBase handler = plugin.GetDataHandler(model);
            handler.ErrorMessage += (sender, text) => errors.Add(text);
            // The script is picked by the model's own version, so handler and script always agree;
            // ReadNode and WriteNode are the same node so a write can be read back.
            handler.Script = plugin.GetScript(StringLookup.GetString(ScriptIds[model.FeatureVersion - 1]), bus);
            handler.ReadNode = node;
            handler.WriteNode = node;
            return handler;
        }

        /// <summary>
        /// Builds data shaped like a saved file: each item is a DataTable with one column named
        /// after the item, of the given type, and one row holding the value. There is no id
        /// extension.
        /// </summary>
        private static FeatureData Data(int version, params (string Item, Type Type, object Value)[] items)
        {
            FeatureData data = new FeatureData(FeatureSet.TouchAndDim.FeatureId, null, version);
            foreach ((string item, Type type, object value) in items)
            {
                DataTable table = new DataTable();
                table.Columns.Add(item, type);
                table.Rows.Add(value);
                data.ItemData.Add(item, new FeatureItemData { ItemName = item, FeatureData = table });
            }
            return data;
        }

        private static string Format(string format)
        {
            // Fills {0} with the feature id, as the handler does in its messages, so texts compare
            // exactly.
            return string.Format(format, FeatureSet.TouchAndDim.FeatureId);
        }

        [Theory]
        [InlineData(1, false, false)]
        [InlineData(2, true, false)]
        [InlineData(3, true, true)]
        public void ViewModelIsInitialisedPerVersion(int version, bool hasIgnoreToggleLimits, bool hasEnabled)
        {
            TouchAndDimViewModelData model = Model(version);

            // Level 0 with limits 0..3 and unit %; the int? limits compare with plain ints inside
            // the tuple.
            Assert.Equal((0, 0, 3, "%"), (model.BrownOutLevel.Value, model.BrownOutLevel.Min, model.BrownOutLevel.Max, model.BrownOutLevel.Unit));
            Assert.True(model.UseLastKnownLevel.Value);
            Assert.False(model.IgnoreToggleLimits.Value);
            Assert.Equal("Brown-out level", model.BrownOutLevel.Text);
            Assert.Equal("Use last known level", model.UseLastKnownLevel.Text);
            Assert.Equal("Ignore toggle limits", model.IgnoreToggleLimits.Text);
            // Version 1 has neither flag, version 2 adds ignore toggle limits and version 3 also
            // has enabled.
            Assert.Equal((hasIgnoreToggleLimits, hasEnabled), (model.HasIgnoreToggleLimits, model.HasEnabled));
            Assert.True(model.IsValid);
        }

        [Fact]
        public void ScriptIsPickedByScriptId()
        {
            // Compares script type names, in ScriptIds order.
            string[] names = ScriptIds.Select(id => plugin.GetScript(StringLookup.GetString(id), bus).GetType().Name).ToArray();

            Assert.Equal(new[] { "BrownOutLevelFeature", "IgnoreToggleLimitsFeature", "EnabledFeature" }, names);
            // An unknown key gives null rather than throwing.
            Assert.Null(plugin.GetScript("unknown", bus));
        }

        [Fact]
        public void ReadFillsTempModelFromTheNode()
        {
            // The bytes 2, 1, 1 read as level 2 with last known level off, ignore toggle limits on
            // and enabled on.
            byte[] memoryBank = bus.GetMemoryBank(node, FeatureMemoryBank);
            memoryBank[4] = 2;
            memoryBank[5] = 1;
            memoryBank[6] = 1;
            FeatureDataHandlerBase handler = Handler(Model(3));

            handler.ReadEnabled();
            handler.ReadConfiguration();

            TouchAndDimViewModelData read = (TouchAndDimViewModelData)handler.TempModel;
            Assert.Equal((2, false, true, true), (read.BrownOutLevel.Value, read.UseLastKnownLevel.Value, read.IgnoreToggleLimits.Value, read.FeatureEnabled));
            Assert.Empty(errors);
        }

        [Fact]
        public void WriteOfVersion2SendsCommandEntries()
        {
            FeatureDataHandlerBase handler = Handler(ConfiguredModel(2, 2));

            handler.WriteConfiguration();
            handler.WriteEnabled();

            // WriteConfiguration and then WriteEnabled each record one entry on bank 0x6402, in
            // that order; the strings show bank, command and data in hex.
            Assert.Equal(new[] { "6402 75 02-00", "6402 78 01" },
                bus.CommandEntries.Select(entry => $"{entry.MemoryBank:X4} {entry.Command:X2} {BitConverter.ToString(entry.Data)}"));
            Assert.Empty(errors);
        }

        [Fact]
        public void WriteOfVersion3UnlocksAndWritesTheMemoryBank()
        {
            FeatureDataHandlerBase handler = Handler(ConfiguredModel(3, 3));

            handler.WriteConfiguration();
            handler.WriteEnabled();

            // Version 3 writes the three bytes straight into the bank and sends no entries. The
            // bytes only land because the script unlocks the bank first: StandInBus drops writes
            // to a locked bank.
            Assert.Equal(new byte[] { 3, 1, 1 }, bus.ReadMemoryBank(node, FeatureMemoryBank, 4, 3));
            Assert.Empty(bus.CommandEntries);
            Assert.Empty(errors);
        }

        [Theory]
        [InlineData(1, "BrownOutLevel=2")]
        [InlineData(2, "BrownOutLevel=2 IgnoreToggleLimits=True")]
        [InlineData(3, "BrownOutLevel=2 IgnoreToggleLimits=True Enabled=True")]
        public void SaveHoldsTheItemsOfTheVersion(int version, string expected)
        {
            FeatureData data = ((IFileDataHandler)Handler(ConfiguredModel(version, 2))).GetFeatureData(true);

            Assert.Equal(version, data.FeatureVersion);
            // Items appear in the order the version adds them, so the joined string also checks
            // their order.
            Assert.Equal(expected, string.Join(" ", data.ItemData.Values.Select(item => $"{item.ItemName}={((DataTable)item.FeatureData).Rows[0][0]}")));
        }

        [Fact]
        public void LoadConvertsVersion1DataForAVersion3Model()
        {
            // Data from version 1, holding only the brown-out level.
            FeatureData data = Data(1, (FeatureSet.TouchAndDim.BrownOutLevel, typeof(int), 2));

            TouchAndDimViewModelData loaded = (TouchAndDimViewModelData)((IFileDataHandler)Handler(Model(3))).SetFeatureData(data, true, true);

            // After conversion the level 2 is kept, last known level is off, and the settings
            // version 1 lacks come out as ignore toggle limits off and enabled on.
            Assert.Equal((2, false, false, true), (loaded.BrownOutLevel.Value, loaded.UseLastKnownLevel.Value, loaded.IgnoreToggleLimits.Value, loaded.FeatureEnabled));
            Assert.Empty(errors);
        }

        [Fact]
        public void ValuesReadAreComparedAndTakenOver()
        {
            // Level 1 on the node against the default model's level 0 with last known level on, so
            // the two differ before Copy.
            bus.GetMemoryBank(node, FeatureMemoryBank)[4] = 1;
            TouchAndDimViewModelData model = Model(1);
            FeatureDataHandlerBase handler = Handler(model);
            int changes = 0;
            // Counts ViewModelChanged; parameter values set by Copy raise it, so at least one
            // change is expected.
            model.ViewModelChanged += (sender, enabledChanged) => changes++;

            handler.ReadConfiguration();
            Assert.False(model.EqualsViewModelFromDevice(handler.TempModel, true, true));
            model.Copy(handler.TempModel);

            Assert.Equal((1, false), (model.BrownOutLevel.Value, model.UseLastKnownLevel.Value));
            Assert.True(model.EqualsViewModelFromDevice(handler.TempModel, true, true));
            Assert.True(model.IsValid);
            Assert.True(changes > 0);
        }

        [Fact]
        public void LastKnownLevelIsSavedAndWrittenAs4()
        {
            // The default model still has UseLastKnownLevel on, so the level 2 set here is
            // overridden: the write sends 4, 0 and the save holds 4.
            TouchAndDimViewModelData model = Model(1);
            model.BrownOutLevel.Value = 2;
            FeatureDataHandlerBase handler = Handler(model);

            handler.WriteConfiguration();
            FeatureData data = ((IFileDataHandler)handler).GetFeatureData(true);

            Assert.Equal(new byte[] { 4, 0 }, bus.CommandEntries.Single().Data);
            Assert.Equal(4, ((DataTable)data.ItemData[FeatureSet.TouchAndDim.BrownOutLevel].FeatureData).Rows[0][0]);
        }

        [Fact]
        public void LastKnownLevelReadOrLoadedKeepsTheEarlierLevel()
        {
            // A stored 4 means last known level. Both the read and the load turn UseLastKnownLevel
            // on but keep the model's earlier level 2 instead of taking 4.
            bus.GetMemoryBank(node, FeatureMemoryBank)[4] = 4;
            TouchAndDimViewModelData model = Model(1);
            model.BrownOutLevel.Value = 2;
            model.UseLastKnownLevel.Value = false;
            FeatureDataHandlerBase handler = Handler(model);

            handler.ReadConfiguration();
            TouchAndDimViewModelData loaded = (TouchAndDimViewModelData)((IFileDataHandler)handler).SetFeatureData(
                Data(1, (FeatureSet.TouchAndDim.BrownOutLevel, typeof(int), 4)), true, true);

            TouchAndDimViewModelData read = (TouchAndDimViewModelData)handler.TempModel;
            Assert.Equal((2, true), (read.BrownOutLevel.Value, read.UseLastKnownLevel.Value));
            Assert.Equal((2, true), (loaded.BrownOutLevel.Value, loaded.UseLastKnownLevel.Value));
        }

        [Fact]
        public void WriteOutOfRangeIsReportedAndSendsNothing()
        {
            TouchAndDimViewModelData model = Model(1);
            // 7 is above the highest fixed level 3. The message names 4 as the top of the range,
            // and the error stops the write before any command entry is recorded.
            model.BrownOutLevel.Value = 7;
            model.UseLastKnownLevel.Value = false;

            Handler(model).WriteConfiguration();

            Assert.Equal(string.Format(FeatureGenericStrings.Script_FeatureValueNotWithinRange, FeatureSet.TouchAndDim.BrownOutLevel, 4), errors.Single());
            Assert.Empty(bus.CommandEntries);
        }

        [Fact]
        public void ValidatorRefusesNullAndOtherModels()
        {
            // A null model gives ArgumentException; a model of another feature gives
            // InvalidCastException whose message names that model's feature id.
            Assert.Throws<ArgumentException>(() => plugin.InitializeViewModel(null, null));
            InvalidCastException exception = Assert.Throws<InvalidCastException>(() => plugin.InitializeViewModel(null, new OtherViewModel()));
            Assert.Equal(string.Format(FeatureGenericStrings.Validator_ViewModelTypeIncorrect, "Other"), exception.Message);
        }

        [Fact]
        public void LoadRefusesUnusableData()
        {
            IFileDataHandler version1 = (IFileDataHandler)Handler(Model(1));
            IFileDataHandler version3 = (IFileDataHandler)Handler(Model(3));
            (string, Type, object) brownOutLevel = (FeatureSet.TouchAndDim.BrownOutLevel, typeof(int), 2);

            // Version 2 data is refused by a version 1 model. Version 3 data lacking BrownOutLevel
            // or lacking Enabled is refused too; each refusal returns null and raises the same
            // loading error.
            Assert.Null(version1.SetFeatureData(Data(2, brownOutLevel, (FeatureSet.TouchAndDim.IgnoreToggleLimits, typeof(bool), true)), true, true));
            Assert.Null(version3.SetFeatureData(Data(3, (FeatureSet.TouchAndDim.Enabled, typeof(bool), true)), true, true));
            Assert.Null(version3.SetFeatureData(Data(3, brownOutLevel, (FeatureSet.TouchAndDim.IgnoreToggleLimits, typeof(bool), true)), true, true));

            Assert.Equal(Enumerable.Repeat(Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues), 3), errors);
        }

        [Fact]
        public void SaveRefusesAnInvalidModel()
        {
            TouchAndDimViewModelData model = Model(1);
            model.BrownOutLevel.Value = 7;
            IFileDataHandler handler = (IFileDataHandler)Handler(model);

            // With level 7 the model is invalid, so saving gives null and raises exactly one
            // error.
            Assert.False(handler.IsDataValidForSaving());
            Assert.Null(handler.GetFeatureData(true));
            Assert.Equal(Format(FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid), errors.Single());
        }

        /// <summary>
        /// A view model of another feature, as the host could hand in.
        /// </summary>
        private class OtherViewModel : FeatureViewModel
        {
            /// <summary>
            /// "Other" is the feature id that appears in the expected cast message.
            /// </summary>
            public OtherViewModel()
                : base("Other", "Other", 1, null)
            {
            }

            public override object Clone() => this;

            public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration) => false;

            public override void InitializeParameterDictionary()
            {
            }
        }
    }
}
