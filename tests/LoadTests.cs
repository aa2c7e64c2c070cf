/*
 * Checks what loading the plugin leaves in the game: the registered box items, the open effect
 * prefabs and the default plugin config file.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace LootBox.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingRegistersBoxesAndEffectsAndWritesTheConfig()
        {
            // Any World call boots the game once; the command's output is not checked here.
            World.Say("inventory");

            ItemDrop[] boxes = ObjectDB.instance.m_items.Where(i => LootBoxPlugin.IsRegisteredLootBox(i.name)).Select(i => i.GetComponent<ItemDrop>()).ToArray();
            // All 170 registered boxes are expected to stack up to 10.
            Assert.Equal(170, boxes.Length);
            Assert.All(boxes, box => Assert.Equal(10, box.m_itemData.m_shared.m_maxStackSize));
            // Nine prefabs are expected to match either the open-sound prefix or the effect
            // suffix.
            Assert.Equal(9, ZNetScene.instance.m_prefabs.Count(p => p.name.StartsWith("sound_open_0") || p.name.EndsWith("_effect")));

            string config = File.ReadAllText(Path.Combine(World.GameDir, "BepInEx", "config", "caldebex.LootBox.cfg"));
            foreach (string entry in new[] { "LockConfiguration = True", "EnableOpenSfx = True", "OpenSfxPrefab = sound_open_01", "EnableOpenVfx = True", "OpenVfxPrefab = gold_effect" })
                Assert.Contains(entry, config);
        }
    }
}
