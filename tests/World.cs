using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LootBox;
using Xunit;

// The plugin wakes once per process, as in the game: every test shares one world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LootBox.Tests
{
    internal static class World
    {
        internal static readonly string GameDir = Path.Combine(Path.GetTempPath(), "lootbox-tests-" + Guid.NewGuid().ToString("N"));
        internal static readonly string CfgDir = Path.Combine(GameDir, "BepInEx", "config", "LootBox");

        // What the world start left, before any test changed it.
        internal static readonly string[] CfgFilesAtStart;
        internal static readonly string[] SyncedFilesAtStart;
        internal static readonly string[] BoxesDefinedAtStart;

        static World()
        {
            GameHost.Boot(GameDir);
            CfgFilesAtStart = Directory.GetFiles(CfgDir).Select(Path.GetFileName).ToArray();
            SyncedFilesAtStart = LootBoxPlugin.SyncedCfgData.Value.Keys.ToArray();
            BoxesDefinedAtStart = Defined();
        }

        internal static string[] Defined() => LootBoxPlugin.BoxDefinitions.Keys.OrderBy(k => k).ToArray();

        // What the player and the log see while the action runs.
        internal static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter seen = new StringWriter();
            Console.SetOut(seen);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return seen.ToString();
        }

        internal static string Say(string line) => Capture(() => GameHost.Run(line));

        // Puts these texts in the cfg folder, one file each, and reloads them from the console.
        internal static string Cfg(params string[] files)
        {
            foreach (string file in Directory.GetFiles(CfgDir))
                File.Delete(file);
            for (int i = 0; i < files.Length; i++)
                File.WriteAllText(Path.Combine(CfgDir, $"caldebex.LootBox.{i}.cfg"), files[i]);
            return Say("lootbox_reload");
        }

        // A fresh inventory holding these stacks.
        internal static List<ItemDrop.ItemData> Holding(params string[] gives)
        {
            List<ItemDrop.ItemData> items = GameHost.Player.GetInventory().GetAllItems();
            items.Clear();
            foreach (string give in gives)
                Say("give " + give);
            return items;
        }

        internal static ItemDrop.ItemData Stack(string prefab) =>
            GameHost.Player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name == prefab);
    }
}
