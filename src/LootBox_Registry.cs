/*
 * Builds two fixed lists of asset names and turns each name into an ItemManager Item, which it
 * hands to LootBoxPlugin.RegisterLootBoxItem. Every item shares the first constructor argument
 * "rd_box" and differs only in its asset name. Both lists are walked in order, first then second,
 * so items are registered in the order the names appear. Nothing is cached or returned; the
 * method's only effect is the sequence of registration calls.
 */
using System.Collections.Generic;
using ItemManager;

namespace LootBox;

/// <summary>
/// Static holder with no state of its own; all the data lives inside the one method, so calling
/// that method again rebuilds the lists and registers every item again.
/// </summary>
internal static class LootBox_Registry
{
	/// <summary>
	/// Registers 170 items in total: 90 from the first list and 80 from the second. The lists are
	/// local, so adding a box means adding a name to either list; both loops treat their entries
	/// the same way.
	/// </summary>
	internal static void RegisterLootBoxes()
	{
		// Nine colour families of ten numbered variants each, from 01 to 10, giving 90 names. A
		// name here must match an asset that the Item constructor can find under "rd_box".
		List<string> LootBox_Asset_List1 = new()
		{
			"rd_gold_lootbox_01",
			"rd_gold_lootbox_02",
			"rd_gold_lootbox_03",
			"rd_gold_lootbox_04",
			"rd_gold_lootbox_05",
			"rd_gold_lootbox_06",
			"rd_gold_lootbox_07",
			"rd_gold_lootbox_08",
			"rd_gold_lootbox_09",
			"rd_gold_lootbox_10",
			"rd_silver_lootbox_01",
			"rd_silver_lootbox_02",
			"rd_silver_lootbox_03",
			"rd_silver_lootbox_04",
			"rd_silver_lootbox_05",
			"rd_silver_lootbox_06",
			"rd_silver_lootbox_07",
			"rd_silver_lootbox_08",
			"rd_silver_lootbox_09",
			"rd_silver_lootbox_10",
			"rd_bronze_lootbox_01",
			"rd_bronze_lootbox_02",
			"rd_bronze_lootbox_03",
			"rd_bronze_lootbox_04",
			"rd_bronze_lootbox_05",
			"rd_bronze_lootbox_06",
			"rd_bronze_lootbox_07",
			"rd_bronze_lootbox_08",
			"rd_bronze_lootbox_09",
			"rd_bronze_lootbox_10",
			"rd_pink_lootbox_01",
			"rd_pink_lootbox_02",
			"rd_pink_lootbox_03",
			"rd_pink_lootbox_04",
			"rd_pink_lootbox_05",
			"rd_pink_lootbox_06",
			"rd_pink_lootbox_07",
			"rd_pink_lootbox_08",
			"rd_pink_lootbox_09",
			"rd_pink_lootbox_10",
			"rd_blue_lootbox_01",
			"rd_blue_lootbox_02",
			"rd_blue_lootbox_03",
			"rd_blue_lootbox_04",
			"rd_blue_lootbox_05",
			"rd_blue_lootbox_06",
			"rd_blue_lootbox_07",
			"rd_blue_lootbox_08",
			"rd_blue_lootbox_09",
			"rd_blue_lootbox_10",
			"rd_red_lootbox_01",
			"rd_red_lootbox_02",
			"rd_red_lootbox_03",
			"rd_red_lootbox_04",
			"rd_red_lootbox_05",
			"rd_red_lootbox_06",
			"rd_red_lootbox_07",
			"rd_red_lootbox_08",
			"rd_red_lootbox_09",
			"rd_red_lootbox_10",
			"rd_green_lootbox_01",
			"rd_green_lootbox_02",
			"rd_green_lootbox_03",
			"rd_green_lootbox_04",
			"rd_green_lootbox_05",
			"rd_green_lootbox_06",
			"rd_green_lootbox_07",
			"rd_green_lootbox_08",
			"rd_green_lootbox_09",
			"rd_green_lootbox_10",
			"rd_dark_lootbox_01",
			"rd_dark_lootbox_02",
			"rd_dark_lootbox_03",
			"rd_dark_lootbox_04",
			"rd_dark_lootbox_05",
			"rd_dark_lootbox_06",
			"rd_dark_lootbox_07",
			"rd_dark_lootbox_08",
			"rd_dark_lootbox_09",
			"rd_dark_lootbox_10",
			"rd_love_lootbox_01",
			"rd_love_lootbox_02",
			"rd_love_lootbox_03",
			"rd_love_lootbox_04",
			"rd_love_lootbox_05",
			"rd_love_lootbox_06",
			"rd_love_lootbox_07",
			"rd_love_lootbox_08",
			"rd_love_lootbox_09",
			"rd_love_lootbox_10"
		};
		
		// Eight families of ten numbered variants each, giving 80 names. These mix gift boxes,
		// loot boxes and the three ravenwood colours, but they are registered exactly like the
		// first list.
		List<string> LootBox_Asset_List2 = new()
		{
			"rd_red_giftbox_01",
			"rd_red_giftbox_02",
			"rd_red_giftbox_03",
			"rd_red_giftbox_04",
			"rd_red_giftbox_05",
			"rd_red_giftbox_06",
			"rd_red_giftbox_07",
			"rd_red_giftbox_08",
			"rd_red_giftbox_09",
			"rd_red_giftbox_10",
			"rd_green_giftbox_01",
			"rd_green_giftbox_02",
			"rd_green_giftbox_03",
			"rd_green_giftbox_04",
			"rd_green_giftbox_05",
			"rd_green_giftbox_06",
			"rd_green_giftbox_07",
			"rd_green_giftbox_08",
			"rd_green_giftbox_09",
			"rd_green_giftbox_10",
			"rd_blue_giftbox_01",
			"rd_blue_giftbox_02",
			"rd_blue_giftbox_03",
			"rd_blue_giftbox_04",
			"rd_blue_giftbox_05",
			"rd_blue_giftbox_06",
			"rd_blue_giftbox_07",
			"rd_blue_giftbox_08",
			"rd_blue_giftbox_09",
			"rd_blue_giftbox_10",
			"rd_award_lootbox_01",
			"rd_award_lootbox_02",
			"rd_award_lootbox_03",
			"rd_award_lootbox_04",
			"rd_award_lootbox_05",
			"rd_award_lootbox_06",
			"rd_award_lootbox_07",
			"rd_award_lootbox_08",
			"rd_award_lootbox_09",
			"rd_award_lootbox_10",
			"rd_ocean_lootbox_01",
			"rd_ocean_lootbox_02",
			"rd_ocean_lootbox_03",
			"rd_ocean_lootbox_04",
			"rd_ocean_lootbox_05",
			"rd_ocean_lootbox_06",
			"rd_ocean_lootbox_07",
			"rd_ocean_lootbox_08",
			"rd_ocean_lootbox_09",
			"rd_ocean_lootbox_10",
			"rd_ravenwood_purple_01",
			"rd_ravenwood_purple_02",
			"rd_ravenwood_purple_03",
			"rd_ravenwood_purple_04",
			"rd_ravenwood_purple_05",
			"rd_ravenwood_purple_06",
			"rd_ravenwood_purple_07",
			"rd_ravenwood_purple_08",
			"rd_ravenwood_purple_09",
			"rd_ravenwood_purple_10",
			"rd_ravenwood_blue_01",
			"rd_ravenwood_blue_02",
			"rd_ravenwood_blue_03",
			"rd_ravenwood_blue_04",
			"rd_ravenwood_blue_05",
			"rd_ravenwood_blue_06",
			"rd_ravenwood_blue_07",
			"rd_ravenwood_blue_08",
			"rd_ravenwood_blue_09",
			"rd_ravenwood_blue_10",
			"rd_ravenwood_red_01",
			"rd_ravenwood_red_02",
			"rd_ravenwood_red_03",
			"rd_ravenwood_red_04",
			"rd_ravenwood_red_05",
			"rd_ravenwood_red_06",
			"rd_ravenwood_red_07",
			"rd_ravenwood_red_08",
			"rd_ravenwood_red_09",
			"rd_ravenwood_red_10"
		};
		
		
		// Nothing checks for repeats, so a name listed twice in either list is built and passed to
		// RegisterLootBoxItem twice.
		foreach (string lootbox_asset_name in LootBox_Asset_List1)
		{
			// Configurability.Disabled turns off ItemManager's per-item configuration, so these
			// boxes get no user-editable settings.
			Item LootBox_Item = new Item("rd_box", lootbox_asset_name)
			{
				Configurable = Configurability.Disabled,
			};

			// Register item
			LootBoxPlugin.RegisterLootBoxItem(LootBox_Item);		
		}
		// Same steps as the first loop. It runs only after every item from the first list has been
		// registered.
		foreach (string lootbox_asset_name in LootBox_Asset_List2)
		{
			// Built with the same "rd_box" argument and the same disabled configurability as the
			// first list's items.
			Item LootBox_Item = new Item("rd_box", lootbox_asset_name)
			{
				Configurable = Configurability.Disabled,
			};

			// Register item
			LootBoxPlugin.RegisterLootBoxItem(LootBox_Item);		
		}
	}
}
