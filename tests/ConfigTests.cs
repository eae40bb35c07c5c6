/*
 * Checks that the mod keeps its config and saved search groups in the data folder. A first start
 * writes default settings and a groups file and binds two hotkeys, one without ctrl and one with
 * it. A start with both files present reads them, and leaving the world writes back changes made
 * in memory.
 */
using System;
using System.IO;
using System.Linq;
using BlockOverlay.Models.Config;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BlockOverlay.Tests;

public class ConfigTests : HostTest
{
    [Fact]
    public void FirstRunRegistersHotkeysAndWritesDefaults()
    {
        // No config is passed, so nothing is on disk and the mod has to write its defaults to
        // ConfigFile.
        Start();

        Assert.False(Host.Api.HotKeys["blocksoverlay"].CurrentMapping.Ctrl);
        Assert.True(Host.Api.HotKeys["blocksoverlayconfig"].CurrentMapping.Ctrl);
        var written = JObject.Parse(File.ReadAllText(ConfigFile));
        Assert.Equal(128, (int)written["MaxSearchRadius"]);
        // The default is half the processor count rounded up: 8 processors give 4 and 3 processors
        // give 2.
        Assert.Equal((int)Math.Ceiling(Environment.ProcessorCount / 2.0), (int)written["Parallelism"]);
        Assert.Equal("#00d4ad", (string)written["Colors"]["statictranslocator"]);
        // The groups file is created on the first start even though no group was ever saved.
        Assert.True(File.Exists(Constants.SearchGroupStoragePath));
    }

    [Fact]
    public void StoredConfigAndGroupsAreReadAndSavedOnLeavingTheWorld()
    {
        // The groups file is written before Start because the mod reads it while it loads.
        Directory.CreateDirectory(Path.GetDirectoryName(Constants.SearchGroupStoragePath)!);
        File.WriteAllText(Constants.SearchGroupStoragePath, """
            { "SavedGroups": [
              { "Id": "11111111-1111-1111-1111-111111111111", "Name": "Ores", "Groups": [ { "Name": "Galena", "SearchCategory": 0, "Codes": [ "game:ore-galena" ] } ] },
              { "Id": "22222222-2222-2222-2222-222222222222", "Name": "Wolves", "Groups": [ { "Name": "Wolf", "SearchCategory": 1, "Codes": [ "game:wolf" ] } ] } ] }
            """);
        Start("""{ "MaxSearchRadius": 40, "Parallelism": 1, "ScanDelay": 1234 }""");

        Assert.Equal(40, ModSystem.Config.MaxSearchRadius);
        Assert.Equal(1234, ModSystem.Config.ScanDelay);
        Assert.Equal(2, ModSystem.SavedSearchGroups.Count);
        // Two saved entries exist, but the active list holds only the Galena group from the first
        // one.
        Assert.Equal("game:ore-galena", Assert.Single(ModSystem.SearchGroups).Codes.Single());

        ModSystem.Config.ScanDelay = 999;
        ModSystem.SavedSearchGroups.RemoveAt(1);
        // Leaving the world writes both files. Host is then nulled so Dispose does not leave a
        // second time.
        Host.LeaveWorld();
        Host = null;

        // Both values are read back from disk, so these checks see what was saved and not the
        // objects in memory.
        Assert.Equal(999, JsonUtilRead<ModConfig>(ConfigFile).ScanDelay);
        Assert.Equal("Ores", Assert.Single(JsonUtilRead<ModSearchGroupStorage>(Constants.SearchGroupStoragePath).SavedGroups).Name);
    }

    private static T JsonUtilRead<T>(string path) => Vintagestory.API.Common.JsonUtil.FromString<T>(File.ReadAllText(path));
}
