/*
 * Parses four arguments, builds and initialises the touch-and-dim view model of the chosen
 * version, then drives the plug-in's data handler against one node on a StandInBus. It reads the
 * node into the handler's TempModel, compares that with the model and copies it over, then writes
 * the argument values. It prints feature memory bank bytes 4 to 6 and the recorded command
 * entries, and reads again. Last it saves the settings as FeatureData and loads them into a fresh
 * model. It returns 2 on bad arguments, 1 when nothing could be saved and 0 otherwise.
 */
using System;
using System.Data;
using CommLayer;
using CommLayer.v0_1.Commands;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.ViewModel;
using FeatureTouchAndDim;
using NetworkLayout;
using Plugin = FeatureTouchAndDim.FeatureTouchAndDim;

/// <summary>
/// Plays the host's part: loads the plug-in, reads and writes one node on the stand-in bus, then
/// saves the settings and loads them again.
/// </summary>
internal static class Program
{
    /// <summary>
    /// The node's memory bank whose bytes 4, 5 and 6 are printed after the write; in the tests a
    /// version 3 handler reads and writes brown-out level, ignore toggle limits and enabled there.
    /// </summary>
    private const ushort FeatureMemoryBank = 0x6411;

    /// <summary>
    /// The script ids of versions 1 to 3: brown-out level, ignore toggle limits, enabled.
    /// </summary>
    private static readonly int[] ScriptIds = { 20867, 20911, 20955 };

    private static int Main(string[] args)
    {
        // These need initial values because the short-circuits in the check below can skip the
        // TryParse calls, so the compiler cannot prove they were assigned.
        int version = 0;
        int level = 0;
        bool useLastKnownLevel = false;
        bool ignoreToggleLimits = false;
        bool enabled = false;
        // The && binds tighter than ||, so the assignment first sets useLastKnownLevel; "last"
        // then skips parsing and leaves level at 0. For example, "2 last true false" gives version
        // 2, last known level, ignore on and enabled off. A number is not range-checked here: a
        // level of 7 reaches the write, which reports it through ErrorMessage.
        if (args.Length != 4
            || !int.TryParse(args[0], out version) || version < 1 || version > 3
            || !(useLastKnownLevel = args[1] == "last") && !int.TryParse(args[1], out level)
            || !bool.TryParse(args[2], out ignoreToggleLimits)
            || !bool.TryParse(args[3], out enabled))
        {
            Console.Error.WriteLine("usage: example <version 1-3> <brown-out level|last> <ignore toggle limits true|false> <enabled true|false>");
            return 2;
        }

        // 1. The view model of the version, initialised.
        Plugin plugin = new Plugin();
        TouchAndDimViewModelData model = (TouchAndDimViewModelData)plugin.GetViewModel(version);
        // No device properties are handed in; this gives the model its defaults, limits and unit,
        // which are printed next.
        plugin.InitializeViewModel(null, model);
        Console.WriteLine($"view model of {plugin.FeatureId} version {version}:");
        PrintParameter(model.BrownOutLevel);
        PrintParameter(model.UseLastKnownLevel);
        PrintParameter(model.IgnoreToggleLimits);
        Console.WriteLine($"  HasIgnoreToggleLimits {model.HasIgnoreToggleLimits}, HasEnabled {model.HasEnabled}");

        // 2. One node on the bus, the script of the version and the data handler.
        StandInBus bus = new StandInBus();
        NetworkNode node = new NetworkNode();
        FeatureDataHandlerBase handler = plugin.GetDataHandler(model);
        // Read, write and load failures surface through this event rather than as exceptions, so
        // without a subscriber they would go unseen.
        handler.ErrorMessage += (sender, text) => Console.WriteLine("error: " + text);
        // ScriptIds is indexed by version - 1 and StringLookup turns the id into the key GetScript
        // matches. An unknown key gives a null script.
        handler.Script = plugin.GetScript(StringLookup.GetString(ScriptIds[version - 1]), bus);
        handler.ReadNode = node;
        handler.WriteNode = node;

        // 3. Read, compare and take over.
        handler.ReadEnabled();
        // Reads fill handler.TempModel, a clone of the model; the model itself only changes at
        // Copy below.
        handler.ReadConfiguration();
        PrintValues("read from the node", (TouchAndDimViewModelData)handler.TempModel);
        Console.WriteLine("equals the model: " + model.EqualsViewModelFromDevice(handler.TempModel, true, true));
        // Copy takes over both flags and each parameter's value, limits and unit, and each value
        // set raises ViewModelChanged.
        model.Copy(handler.TempModel);

        // 4. Write the arguments, show what the node received, and read again.
        if (useLastKnownLevel)
        {
            // BrownOutLevel keeps its value: while UseLastKnownLevel is true, the write and the
            // save carry level 4 instead.
            model.UseLastKnownLevel.Value = true;
        }
        else
        {
            model.BrownOutLevel.Value = level;
            model.UseLastKnownLevel.Value = false;
        }
        model.IgnoreToggleLimits.Value = ignoreToggleLimits;
        model.FeatureEnabled = enabled;
        // Version 3 unlocks the bank and writes bytes 4 to 6, while versions 1 and 2 send command
        // entries. The bus records entries without applying them, so on those versions the printed
        // bytes stay as read.
        handler.WriteConfiguration();
        handler.WriteEnabled();
        // GetMemoryBank returns the bus's own array, so these are the node's bytes as they are
        // now.
        byte[] memoryBank = bus.GetMemoryBank(node, FeatureMemoryBank);
        Console.WriteLine($"feature memory bank bytes 4, 5, 6: {memoryBank[4]} {memoryBank[5]} {memoryBank[6]}");
        foreach (CommandEntry entry in bus.CommandEntries)
        {
            Console.WriteLine($"command entry: bank 0x{entry.MemoryBank:X4}, command 0x{entry.Command:X2}, data {BitConverter.ToString(entry.Data)}");
        }
        handler.ReadEnabled();
        // On versions 1 and 2 this shows the earlier bytes again, since the command entries were
        // never applied to the bank.
        handler.ReadConfiguration();
        PrintValues("read back", (TouchAndDimViewModelData)handler.TempModel);

        // 5. Save as feature data and load it into a fresh model.
        FeatureData data = ((IFileDataHandler)handler).GetFeatureData(true);
        // Null when the model is invalid, for example a level of 7, outside 0..3; an error message
        // is raised as well.
        if (data == null)
        {
            Console.WriteLine("nothing saved");
            return 1;
        }
        Console.WriteLine($"saved feature data version {data.FeatureVersion}:");
        // One item per setting the version has: version 1 has BrownOutLevel only, 2 adds
        // IgnoreToggleLimits, 3 also adds Enabled.
        foreach (FeatureItemData item in data.ItemData.Values)
        {
            // Each item's table holds one row with one column, so cell [0][0] is the saved value.
            Console.WriteLine($"  {item.ItemName} = {((DataTable)item.FeatureData).Rows[0][0]}");
        }
        TouchAndDimViewModelData freshModel = (TouchAndDimViewModelData)plugin.GetViewModel(version);
        plugin.InitializeViewModel(null, freshModel);
        FeatureDataHandlerBase loader = plugin.GetDataHandler(freshModel);
        loader.ErrorMessage += (sender, text) => Console.WriteLine("error: " + text);
        // Gives null and raises an error when the data does not fit this version's model. Older
        // data is converted first, so version 1 data loads into a version 3 model.
        TouchAndDimViewModelData loaded = (TouchAndDimViewModelData)((IFileDataHandler)loader).SetFeatureData(data, true, true);
        if (loaded != null)
        {
            PrintValues("loaded", loaded);
        }
        return 0;
    }

    private static void PrintParameter<T>(Parameter<T> parameter) where T : struct, IComparable<T>
    {
        // "none" only when both limits are unset; with one set, the other prints as empty.
        string limits = parameter.Min == null && parameter.Max == null ? "none" : $"{parameter.Min}..{parameter.Max}";
        Console.WriteLine($"  {parameter.Text}: {parameter.Value}{parameter.Unit}, limits {limits}");
    }

    private static void PrintValues(string title, TouchAndDimViewModelData model)
    {
        Console.WriteLine($"{title}: brown-out level {model.BrownOutLevel.Value}, use last known level {model.UseLastKnownLevel.Value}, "
            + $"ignore toggle limits {model.IgnoreToggleLimits.Value}, enabled {model.FeatureEnabled}");
    }
}
