using HarmonyLib;

namespace LootBox;

internal static class LootBox_Opening
{
	/// <summary>
	/// Chance is a percentage from 0 to 100, as the cfg parser checks it.
	/// </summary>
	internal static bool RollChance(float chance)
	{
		// Random.Range with floats can return its upper end, so 100 is decided without a roll.
		if (chance >= 100f)
			return true;

		return UnityEngine.Random.Range(0f, 100f) < chance;
	}

	/// <summary>
	/// Both ends are included, so "50-100" can give 100.
	/// </summary>
	internal static int RollAmount(int min, int max)
	{
		// Random.Range with ints leaves out its upper end.
		return UnityEngine.Random.Range(min, max + 1);
	}

	// A right-click in the inventory screen comes here. A lootbox is opened instead of the game's
	// own use, which has nothing to do with it; every other item is used as before.
	[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
	private static class Humanoid_UseItem_Patch
	{
		private static bool Prefix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item)
		{
			if (__instance != Player.m_localPlayer || !LootBoxPlugin.IsRegisteredLootBox(LootBoxPlugin.GetItemPrefabName(item)))
				return true;

			LootBoxPlugin.TryOpenLootBox(Player.m_localPlayer, inventory ?? __instance.GetInventory(), item);
			return false;
		}
	}
}
