/*
 * Checks opening a box from the inventory: which rewards are given, the centre message, the sound
 * and visual effects, refusal of boxes whose rewards or definition cannot be resolved, and rewards
 * dropped in the world when they do not fit.
 */
using System.Collections.Generic;
using Xunit;

namespace LootBox.Tests
{
    public class OpeningTests
    {
        [Fact]
        public void OpeningGivesTheRolledRewardsWithMessageAndEffects()
        {
            // A chance of 100 always gives the reward and a chance of 0 never does.
            World.Cfg("[rd_gold_lootbox_01]\nCoins=100,50-100,1\nSwordIron=100,1,9\nAmber=0,1,1");
            // The returned list is the live inventory, so it reflects the stacks left after
            // opening.
            List<ItemDrop.ItemData> items = World.Holding("rd_gold_lootbox_01 3");

            string seen = World.Say("use rd_gold_lootbox_01");

            Assert.Equal(2, World.Stack("rd_gold_lootbox_01").m_stack);
            Assert.InRange(World.Stack("Coins").m_stack, 50, 100);
            // The sword's quality is expected to be 4, not the 9 written in the CFG.
            Assert.Equal(4, World.Stack("SwordIron").m_quality);
            // The three stacks are the two remaining boxes, the coins and the sword; no Amber.
            Assert.Equal(3, items.Count);
            Assert.Contains("[Center message] You opened the lootbox!", seen);
            Assert.Contains("Effect: sound_open_01(Clone)", seen);
            Assert.Contains("Effect: gold_effect(Clone)", seen);
        }

        [Fact]
        public void WithTheSoundOffOnlyTheVisualEffectPlays()
        {
            World.Cfg("[rd_gold_lootbox_01]\nCoins=100,1,1");
            World.Holding("rd_gold_lootbox_01");
            // The sound switch is turned back on in the finally block because later tests expect
            // the sound effect.
            LootBoxPlugin.CE_EnableOpenSfx.Value = false;
            try
            {
                string seen = World.Say("use rd_gold_lootbox_01");

                Assert.DoesNotContain("sound_open", seen);
                Assert.Contains("Effect: gold_effect(Clone)", seen);
            }
            finally
            {
                LootBoxPlugin.CE_EnableOpenSfx.Value = true;
            }
        }

        [Fact]
        public void RefusedOpeningsKeepTheBox()
        {
            // One unknown reward item makes the whole opening fail, so even the coins are not
            // given. The second box is registered but has no section in this CFG.
            World.Cfg("[rd_gold_lootbox_01]\nCoins=100,1,1\nNoSuchItem=100,1,1");
            List<ItemDrop.ItemData> items = World.Holding("rd_gold_lootbox_01", "rd_gold_lootbox_02");

            string seen = World.Say("use rd_gold_lootbox_01") + World.Say("use rd_gold_lootbox_02");

            Assert.Contains("reward item not found in ObjectDB: NoSuchItem", seen);
            Assert.Contains("definition not found for registered prefab 'rd_gold_lootbox_02'", seen);
            Assert.DoesNotContain("Center message", seen);
            Assert.Equal(2, items.Count);
            // Neither refused opening uses up a box.
            Assert.All(items, box => Assert.Equal(1, box.m_stack));
        }

        [Fact]
        public void RewardsThatDoNotFitAreDroppedInTheWorld()
        {
            World.Cfg("[rd_gold_lootbox_01]\nCoins=100,5,1");
            // This load is meant to leave no room for the coins, so the reward is dropped in the
            // world instead of added to the inventory.
            World.Holding("rd_gold_lootbox_01 2", "SwordIron 7");

            string seen = World.Say("use rd_gold_lootbox_01");

            Assert.Contains("Dropped: 5 Coins", seen);
            Assert.Equal(1, World.Stack("rd_gold_lootbox_01").m_stack);
            Assert.Null(World.Stack("Coins"));
        }
    }
}
