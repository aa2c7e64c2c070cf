/*
 * Adds a lootbox's reward list to the game's item tooltip through a Harmony postfix on the
 * five-argument ItemData.GetTooltip. The postfix leaves the tooltip as it is unless the item's
 * prefab is a registered lootbox with a definition in LootBoxPlugin.BoxDefinitions. Otherwise it
 * appends a localized heading and one line per reward, in definition order, with the reward item's
 * display name, amount and chance. Display names come from ObjectDB and are localized once per
 * prefab name, then served from the cache until it is cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace LootBox
{
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
        typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int))]
    internal static class LootBoxTooltipBuilder
    {
        // Reward item prefab name to its localized display name. Cleared whenever definitions are
        // loaded, reloaded or synced.
        private static readonly Dictionary<string, string> ItemNameCache = new Dictionary<string, string>(StringComparer.Ordinal);

        internal static void ClearItemNameCache() => ItemNameCache.Clear();

        private static void Postfix(ItemDrop.ItemData item, ref string __result)
        {
            string prefabName = LootBoxPlugin.GetItemPrefabName(item);
            if (!LootBoxPlugin.IsRegisteredLootBox(prefabName) ||
                !LootBoxPlugin.BoxDefinitions.TryGetValue(prefabName, out LootBoxDefinition definition))
                return;

            StringBuilder tooltip = new StringBuilder(__result);
            tooltip.Append("\n\n").Append(Localization.instance.Localize("$lootbox_tooltip_rewards"));

            foreach (LootRewardDefinition reward in definition.rewards)
            {
                // Equal ends show one number, so a range of 5 to 5 gives "5", while 10 to 20 gives
                // "10-20".
                string amount = reward.amount_min == reward.amount_max
                    ? reward.amount_min.ToString(CultureInfo.InvariantCulture)
                    : reward.amount_min + "-" + reward.amount_max;

                // The chance keeps at most two decimals, so 12.5 shows as 12.5%, 33.333 as 33.33%
                // and 100 as 100%.
                tooltip.Append('\n').Append(GetItemDisplayName(reward.item)).Append(' ').Append(amount)
                    .Append(" (").Append(reward.chance.ToString("0.##", CultureInfo.InvariantCulture)).Append("%)");
            }

            __result = tooltip.ToString();
        }

        private static string GetItemDisplayName(string itemName)
        {
            if (ItemNameCache.TryGetValue(itemName, out string cached))
                return cached;

            // An item that ObjectDB does not know shows its raw name and is not cached, so it is
            // looked up again once ObjectDB has it.
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemName) : null;
            ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
                return itemName;

            string displayName = Localization.instance.Localize(drop.m_itemData.m_shared.m_name);
            ItemNameCache[itemName] = displayName;
            return displayName;
        }
    }
}
