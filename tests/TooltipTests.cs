/*
 * Checks that a box's tooltip lists its possible rewards and that other items get no reward list.
 */
using Xunit;

namespace LootBox.Tests
{
    public class TooltipTests
    {
        [Fact]
        public void BoxTooltipListsItsRewardsAndOtherItemsGetNone()
        {
            World.Cfg(LootBoxPlugin.GetDefaultLootBoxCfg());
            World.Holding("rd_gold_lootbox_01", "Coins");

            // The rewards are listed in CFG order, each as amount range and chance.
            Assert.Contains("Possible rewards:\nCoins 50-100 (100%)\nAmber 1-3 (35%)", World.Say("tooltip rd_gold_lootbox_01"));
            Assert.DoesNotContain("Possible rewards", World.Say("tooltip Coins"));
        }
    }
}
