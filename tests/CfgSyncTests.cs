/*
 * Tests reloading and syncing box definitions against the one shared World, whose plugin starts
 * once for the whole run. Each test leaves the CFG folder, the synced data or the server flags in
 * a state the next test can build on, or restores them in a finally block. Parse failures must
 * never replace the definitions already in use.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LootBox.Tests
{
    public class CfgSyncTests
    {
        [Fact]
        public void ServerStartWritesTheDefaultCfgAndSyncsItsBoxes()
        {
            // At start the plugin wrote one default file, synced that same file, and defined the
            // two gold boxes from it.
            Assert.Equal(new[] { "caldebex.LootBox.main.cfg" }, World.CfgFilesAtStart);
            Assert.Equal(new[] { "caldebex.LootBox.main.cfg" }, World.SyncedFilesAtStart);
            Assert.Equal(new[] { "rd_gold_lootbox_01", "rd_gold_lootbox_02" }, World.BoxesDefinedAtStart);
        }

        [Fact]
        public void ConsoleReloadLoadsEveryFileAndRefusesAPrefabInTwo()
        {
            // Two files with different prefabs load together, and the synced data holds one entry
            // per file.
            string reloaded = World.Cfg("[rd_gold_lootbox_01]\nCoins=100,5,1", "[rd_pink_lootbox_01]\nRuby=50,1,1");

            Assert.Contains("[console] LootBox CFG reloaded.", reloaded);
            Assert.Equal(new[] { "rd_gold_lootbox_01", "rd_pink_lootbox_01" }, World.Defined());
            Assert.Equal(2, LootBoxPlugin.SyncedCfgData.Value.Count);

            // The same prefab in two files fails the reload as a whole. Both the definitions and
            // the synced snapshot keep the pink box from the previous load.
            string refused = World.Cfg("[rd_gold_lootbox_01]\nCoins=100,5,1", "[rd_gold_lootbox_01]\nRuby=50,1,1");

            Assert.Contains("[Error: LootBox] Failed to reload LootBox CFG from console", refused);
            Assert.Equal(new[] { "rd_gold_lootbox_01", "rd_pink_lootbox_01" }, World.Defined());
            Assert.Contains("[rd_pink_lootbox_01]", string.Concat(LootBoxPlugin.SyncedCfgData.Value.Values));
        }

        [Fact]
        public void ClientAppliesASyncedSnapshotAndKeepsItsDefinitionsOnABadOne()
        {
            // Setting the synced value stands in for a snapshot arriving from the server; the
            // definitions are replaced, leaving only the blue box.
            LootBoxPlugin.SyncedCfgData.Value = new Dictionary<string, string> { ["caldebex.LootBox.main.cfg"] = "[rd_blue_lootbox_01]\nAmber=100,2,1" };
            Assert.Equal(new[] { "rd_blue_lootbox_01" }, World.Defined());

            // A chance of 200 is outside the 0 to 100 range, so this snapshot fails to parse and
            // the blue box stays.
            string log = World.Capture(() =>
                LootBoxPlugin.SyncedCfgData.Value = new Dictionary<string, string> { ["caldebex.LootBox.main.cfg"] = "[rd_red_lootbox_01]\nAmber=200,2,1" });

            Assert.Contains("Keeping current definitions", log);
            Assert.Equal(new[] { "rd_blue_lootbox_01" }, World.Defined());
        }

        [Fact]
        public void ReloadRequestIsTakenFromAdminPeersOnly()
        {
            // This resets the folder to one file with amount 5 before the two peers connect.
            World.Cfg("[rd_gold_lootbox_01]\nCoins=100,5,1");
            World.Say("connect guest");
            World.Say("connect boss admin");
            // The file is changed on disk without a reload, so amount_min only becomes 7 if a
            // request actually reloads.
            File.WriteAllText(Path.Combine(World.CfgDir, "caldebex.LootBox.0.cfg"), "[rd_gold_lootbox_01]\nCoins=100,7,1");

            Assert.Contains("reload denied", World.Say("request guest"));
            Assert.Equal(5, LootBoxPlugin.BoxDefinitions["rd_gold_lootbox_01"].rewards[0].amount_min);

            World.Say("request boss");
            Assert.Equal(7, LootBoxPlugin.BoxDefinitions["rd_gold_lootbox_01"].rewards[0].amount_min);
        }

        [Fact]
        public void RemoteClientConsoleAsksTheServerOnlyAsAdmin()
        {
            // Client mode sends the console command to the server instead of reloading locally.
            // The finally block restores server mode and the admin flag because later tests share
            // them.
            ZNet.m_isServer = false;
            try
            {
                Assert.Contains("lootbox_reload is for admins only.", World.Say("lootbox_reload"));
                LootBoxPlugin.ConfigSync.IsAdminOnServer = true;
                Assert.Contains("LootBox CFG reload requested from the server.", World.Say("lootbox_reload"));
            }
            finally
            {
                ZNet.m_isServer = true;
                LootBoxPlugin.ConfigSync.IsAdminOnServer = false;
            }
        }
    }
}
