/*
 * Turns text cfg files into lootbox definitions and opens boxes for players. The server reads
 * every matching cfg file from disk and parses it into BoxDefinitions. It then pushes the raw file
 * texts through a ServerSync custom value, and every peer reparses that same text when the value
 * changes. Opening a box resolves and rolls every reward, builds the reward items, and only then
 * takes one box from the stack and hands out the items. Harmony postfixes on ZNet, ObjectDB and
 * Terminal start-up tie loading, reapplying and the lootbox_reload console command into the game's
 * lifecycle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using HarmonyLib;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Configuration;
using ServerSync;
using UnityEngine;

namespace LootBox
{
    /// <summary>
    /// All state here is static, so the nested patch classes and other types can reach definitions,
    /// registrations and config entries without a plugin instance.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class LootBoxPlugin : BaseUnityPlugin
    {
        internal const string ModName = "LootBox";
        internal const string ModVersion = "1.1.6";
        internal const string Author = "caldebex";
        private const string ModGUID = Author + "." + ModName;
        /// <summary>
        /// Keyed by the exact section name from the cfg, compared ordinally (case-sensitive).
        /// TryOpenLootBox looks boxes up by the name from GetItemPrefabName, so
        /// "RD_Gold_Lootbox_01" would not match "rd_gold_lootbox_01". Each reload clears this map
        /// and refills it wholesale.
        /// </summary>
        internal static readonly Dictionary<string, LootBoxDefinition> BoxDefinitions = new Dictionary<string, LootBoxDefinition>(StringComparer.Ordinal);

        /// <summary>
        /// Passed as the tag of a ConfigDescription so a configuration manager that looks for a
        /// class of this name can hide the entry.
        /// </summary>
        private class ConfigurationManagerAttributes
        {
            /// <summary>
            /// False hides the entry in such a UI; the entry is still bound and saved.
            /// </summary>
            public bool? Browsable = false;
        }

        /// <summary>
        /// Keyed by the plugin GUID; PatchAll in Awake applies every nested [HarmonyPatch] class
        /// below.
        /// </summary>
        private readonly Harmony _harmony = new Harmony(ModGUID);

        /// <summary>
        /// Static, so a second plugin instance in the same process skips bootstrapping and reuses
        /// the existing config entries and sync objects.
        /// </summary>
        private static bool _bootstrapped = false;

        /// <summary>
        /// Every registered or defined box prefab is forced to this max stack size, both at
        /// registration and on each reload.
        /// </summary>
        internal const int GlobalLootBoxStack = 10;

        /// <summary>
        /// Created in SetupServerSync and stays null if that fails; config(), InitializeCfgSync and
        /// IsLocalPlayerAdmin all handle the null case.
        /// </summary>
        internal static ConfigSync ConfigSync;

        // Main authoritative source:
        // key   = cfg file name
        // value = raw cfg text
        internal static CustomSyncedValue<Dictionary<string, string>> SyncedCfgData;

        // Client -> Server
        internal const string RpcReloadCfgRequest = ModName + "_ReloadCfgRequest";

        // Multiple CFG support:
        // drop more .cfg files in the lootbox config folder and keep this pattern.
        private const string CfgSearchPattern = "caldebex.LootBox.*.cfg";

        // Default CFG file created only when there are no CFG files in the folder.
        private const string DefaultCfgFileName = "caldebex.LootBox.main.cfg";

        /// <summary>
        /// ServerSync's locking entry: when true on the server, clients cannot override synced
        /// entries locally.
        /// </summary>
        private static ConfigEntry<bool> _serverConfigLocked;

        /// <summary>
        /// Set before the synced value is created, so InitializeCfgSync attaches the ValueChanged
        /// handler at most once per process.
        /// </summary>
        private static bool _cfgSyncInitialized = false;
        /// <summary>
        /// Static and set before the first disk load, so this world-start load runs once per
        /// process even if later ZNet instances start.
        /// </summary>
        private static bool _authorityCfgInitialized = false;
        /// <summary>
        /// Guards against registering the same RPC name twice on ZRoutedRpc.
        /// </summary>
        private static bool _cfgRpcRegistered = false;

        /// <summary>
        /// Rebuilds definitions from the current synced snapshot rather than from disk. A parse
        /// error propagates out of here, and because ApplyCfgSources parses before clearing, the
        /// previous definitions are then left in place.
        /// </summary>
        internal static void LoadLootBoxDefinitions()
        {
            // Without a synced value there is no source at all, so the box list becomes empty and
            // tooltip name caching starts over.
            if (SyncedCfgData == null)
            {
                BoxDefinitions.Clear();
                LootBoxTooltipBuilder.ClearItemNameCache();
                return;
            }

            ApplyCfgSources(SyncedCfgData.Value);
            ApplyLoadedBoxDefinitions();
            // Cleared after the new definitions are in place so tooltips rebuild names against the
            // new reward lists.
            LootBoxTooltipBuilder.ClearItemNameCache();
        }

        /// <summary>
        /// Parsing happens first into a separate map, so if any file throws, BoxDefinitions keeps
        /// its old contents.
        /// </summary>
        internal static void ApplyCfgSources(Dictionary<string, string> cfgSources)
        {
            Dictionary<string, LootBoxDefinition> parsed = ParseCfgSources(cfgSources);

            BoxDefinitions.Clear();
            foreach (KeyValuePair<string, LootBoxDefinition> kv in parsed)
                BoxDefinitions[kv.Key] = kv.Value;
        }

        /// <summary>
        /// Merges every cfg text into one map keyed by box prefab. A box may appear in only one
        /// file. For example, if a.cfg and b.cfg both define [box_x], a.cfg is parsed first because
        /// of the case-insensitive order by name, and the b.cfg entry throws. The whole call then
        /// fails and nothing is applied.
        /// </summary>
        internal static Dictionary<string, LootBoxDefinition> ParseCfgSources(Dictionary<string, string> cfgSources)
        {
            Dictionary<string, LootBoxDefinition> parsed = new Dictionary<string, LootBoxDefinition>(StringComparer.Ordinal);

            // No sources gives an empty map, and callers then clear all definitions rather than
            // treat it as an error.
            if (cfgSources == null || cfgSources.Count == 0)
                return parsed;

            // Sorting by name makes the parse order, and so which file reports a duplicate, the
            // same on server and clients.
            foreach (KeyValuePair<string, string> kv in cfgSources.OrderBy(k => k.Key, StringComparer.OrdinalIgnoreCase))
            {
                string sourceName = kv.Key;
                string cfgText = kv.Value ?? string.Empty;

                // An empty or whitespace-only file is skipped silently, not rejected.
                if (string.IsNullOrWhiteSpace(cfgText))
                    continue;

                List<LootBoxDefinition> boxes = ParseCfgFile(cfgText, sourceName);
                foreach (LootBoxDefinition box in boxes)
                {
                    // Duplicates within one file are caught in ParseCfgFile; this check catches
                    // the same prefab defined in two different files.
                    if (parsed.ContainsKey(box.prefab))
                        throw new InvalidOperationException("Duplicate box prefab detected across CFG files: " + box.prefab);

                    parsed[box.prefab] = box;
                }
            }

            return parsed;
        }

        /// <summary>
        /// Parses one INI-like text: "[prefab]" starts a box, and each following
        /// "Item=Chance,Amount,Quality" line adds a reward. Errors throw at once with the file name
        /// and a 1-based line number, so a single bad line rejects the whole file.
        /// </summary>
        private static List<LootBoxDefinition> ParseCfgFile(string cfg, string sourceName)
        {
            List<LootBoxDefinition> boxes = new List<LootBoxDefinition>();
            Dictionary<string, LootBoxDefinition> byPrefab = new Dictionary<string, LootBoxDefinition>(StringComparer.Ordinal);

            // CRLF, lone CR and LF all split the same way; the built-in default text uses CRLF.
            string normalized = cfg.Replace("\r\n", "\n").Replace('\r', '\n');
            string[] lines = normalized.Split('\n');

            LootBoxDefinition current = null;

            for (int i = 0; i < lines.Length; i++)
            {
                // Lines are trimmed, so indentation is ignored. The index still counts blank and
                // comment lines, so the reported line numbers match the file.
                string line = lines[i].Trim();

                if (string.IsNullOrWhiteSpace(line))
                    continue;

                // Comments are recognised only at the start of a line. "Amber=35,1-3,1 # note"
                // keeps the comment text in its third value, "1 # note" fails the quality parse,
                // and the line throws.
                if (line.StartsWith("#", StringComparison.Ordinal) ||
                    line.StartsWith("//", StringComparison.Ordinal))
                    continue;

                // A section header: "[ box ]" yields prefab "box" after the inner trim.
                if (line.StartsWith("[", StringComparison.Ordinal) &&
                    line.EndsWith("]", StringComparison.Ordinal))
                {
                    string prefab = line.Substring(1, line.Length - 2).Trim();
                    if (string.IsNullOrWhiteSpace(prefab))
                        throw new InvalidOperationException($"CFG '{sourceName}' has an empty section name at line {i + 1}.");

                    // The same section twice in one file is rejected rather than merged.
                    if (byPrefab.ContainsKey(prefab))
                        throw new InvalidOperationException("CFG '" + sourceName + "' contains duplicated prefab section: " + prefab);

                    // Every reward line after this header, up to the next header, attaches to this
                    // box.
                    current = new LootBoxDefinition { prefab = prefab };
                    byPrefab[prefab] = current;
                    boxes.Add(current);
                    continue;
                }

                // A reward line before the first header has no box to belong to.
                if (current == null)
                    throw new InvalidOperationException($"CFG '{sourceName}' has reward data outside of a section at line {i + 1}.");

                // The '=' must have text on both sides: "=5,1,1" gives eq 0 and "Coins=" puts eq
                // at the last index, so both throw.
                int eq = line.IndexOf('=');
                if (eq <= 0 || eq == line.Length - 1)
                    throw new InvalidOperationException($"CFG '{sourceName}' has invalid reward syntax at line {i + 1}. Expected Item=Chance,Amount,Quality");

                // The item name is kept as written; whether it exists in ObjectDB is only checked
                // when a box is opened.
                string item = line.Substring(0, eq).Trim();
                string values = line.Substring(eq + 1).Trim();

                if (string.IsNullOrWhiteSpace(item))
                    throw new InvalidOperationException($"CFG '{sourceName}' has a reward with empty item at line {i + 1}.");

                // A decimal comma breaks the split: "Coins=12,5,1,1" yields four parts and throws,
                // so chance must use '.'.
                string[] parts = values.Split(',');
                if (parts.Length != 3)
                    throw new InvalidOperationException($"CFG '{sourceName}' reward '{item}' at line {i + 1} must contain exactly 3 values: Chance,Amount,Quality");

                // Chance is a percentage and is parsed with the invariant culture, so "12.5" means
                // 12.5% on any system locale.
                if (!float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float chance))
                    throw new InvalidOperationException($"CFG '{sourceName}' reward '{item}' at line {i + 1} has invalid chance '{parts[0].Trim()}'.");

                // Accepts either a fixed amount "3" or a range "1-3"; the range rules are checked
                // just below.
                ParseAmountRange(parts[1].Trim(), sourceName, item, i + 1, out int amountMin, out int amountMax);

                if (!int.TryParse(parts[2].Trim(), out int quality))
                    throw new InvalidOperationException($"CFG '{sourceName}' reward '{item}' at line {i + 1} has invalid quality '{parts[2].Trim()}'.");

                // Range checks follow parsing: chance must be within 0..100 inclusive, amount_min
                // at least 1, amount_max at least amount_min, and quality at least 1. Quality has
                // no upper limit here; it is clamped against the item's maximum when a box is
                // opened.
                if (chance < 0f || chance > 100f)
                    throw new InvalidOperationException($"Box '{current.prefab}' reward '{item}' in '{sourceName}' has invalid chance {chance}. Valid range is 0 to 100.");

                if (amountMin < 1)
                    throw new InvalidOperationException($"Box '{current.prefab}' reward '{item}' in '{sourceName}' has invalid amount_min {amountMin}. Minimum is 1.");

                if (amountMax < amountMin)
                    throw new InvalidOperationException($"Box '{current.prefab}' reward '{item}' in '{sourceName}' has amount_max lower than amount_min.");

                if (quality < 1)
                    throw new InvalidOperationException($"Box '{current.prefab}' reward '{item}' in '{sourceName}' has invalid quality {quality}. Minimum is 1.");

                // Each valid line appends one reward; rewards keep file order, which is also the
                // order of rolling and delivery.
                current.rewards.Add(new LootRewardDefinition
                {
                    item = item,
                    chance = chance,
                    amount_min = amountMin,
                    amount_max = amountMax,
                    quality = quality
                });
            }

            // A section with no reward lines passes the loop above and is rejected here.
            ValidateCfgBoxes(boxes, sourceName);
            return boxes;
        }

        /// <summary>
        /// "5" gives min = max = 5, and "50-100" gives 50 and 100. Checks that min is at least 1
        /// and max at least min are left to ParseCfgFile. A negative value such as "-3" takes the
        /// range path, splits into "" and "3", and throws on the empty min.
        /// </summary>
        private static void ParseAmountRange(
            string rawAmount,
            string sourceName,
            string item,
            int lineNumber,
            out int amountMin,
            out int amountMax)
        {
            amountMin = 0;
            amountMax = 0;

            if (string.IsNullOrWhiteSpace(rawAmount))
                throw new InvalidOperationException($"CFG '{sourceName}' reward '{item}' at line {lineNumber} has empty amount.");

            int dash = rawAmount.IndexOf('-');
            if (dash < 0)
            {
                if (!int.TryParse(rawAmount, out amountMin))
                    throw new InvalidOperationException($"CFG '{sourceName}' reward '{item}' at line {lineNumber} has invalid amount '{rawAmount}'.");

                amountMax = amountMin;
                return;
            }

            // "1-2-3" splits into three parts and is rejected as a malformed range.
            string[] parts = rawAmount.Split('-');
            if (parts.Length != 2)
                throw new InvalidOperationException($"CFG '{sourceName}' reward '{item}' at line {lineNumber} has invalid amount range '{rawAmount}'. Expected Min-Max");

            if (!int.TryParse(parts[0].Trim(), out amountMin))
                throw new InvalidOperationException($"CFG '{sourceName}' reward '{item}' at line {lineNumber} has invalid amount_min '{parts[0].Trim()}'.");

            if (!int.TryParse(parts[1].Trim(), out amountMax))
                throw new InvalidOperationException($"CFG '{sourceName}' reward '{item}' at line {lineNumber} has invalid amount_max '{parts[1].Trim()}'.");
        }

        /// <summary>
        /// A second pass over the boxes built from one file: it rejects null entries, blank
        /// prefabs, duplicate trimmed names, boxes without rewards and rewards with a blank item.
        /// </summary>
        private static void ValidateCfgBoxes(List<LootBoxDefinition> boxes, string sourceName)
        {
            HashSet<string> validatedPrefabs = new HashSet<string>(StringComparer.Ordinal);

            for (int boxIndex = 0; boxIndex < boxes.Count; boxIndex++)
            {
                LootBoxDefinition box = boxes[boxIndex]
                    ?? throw new InvalidOperationException($"CFG '{sourceName}' has a null box at index {boxIndex}.");

                if (string.IsNullOrWhiteSpace(box.prefab))
                    throw new InvalidOperationException($"CFG '{sourceName}' has a box with empty prefab at index {boxIndex}.");

                string normalizedPrefab = box.prefab.Trim();
                // HashSet.Add returns false on a repeat, which makes the duplicate check and the
                // insert one step.
                if (!validatedPrefabs.Add(normalizedPrefab))
                    throw new InvalidOperationException("CFG '" + sourceName + "' contains duplicated prefab: " + normalizedPrefab);

                if (box.rewards == null || box.rewards.Count == 0)
                    throw new InvalidOperationException("Box '" + normalizedPrefab + "' in '" + sourceName + "' has no rewards.");

                for (int rewardIndex = 0; rewardIndex < box.rewards.Count; rewardIndex++)
                {
                    LootRewardDefinition reward = box.rewards[rewardIndex]
                        ?? throw new InvalidOperationException($"Box '{normalizedPrefab}' in '{sourceName}' has a null reward at index {rewardIndex}.");

                    if (string.IsNullOrWhiteSpace(reward.item))
                        throw new InvalidOperationException($"Box '{normalizedPrefab}' in '{sourceName}' has a reward with empty item at index {rewardIndex}.");
                }

                // The trimmed name is written back so the map keys in ParseCfgSources use the
                // normalized form.
                box.prefab = normalizedPrefab;
            }
        }

        /// <summary>
        /// Written to disk only when the folder has no matching cfg file. "Coins=100,50-100,1"
        /// means a 100% chance of 50 to 100 coins at quality 1, and "SurtlingCore=25,1,1" a 25%
        /// chance of exactly one.
        /// </summary>
        internal static string GetDefaultLootBoxCfg() =>
            "[rd_gold_lootbox_01]\r\n" +
            "Coins=100,50-100,1\r\n" +
            "Amber=35,1-3,1\r\n" +
            "\r\n" +
            "[rd_gold_lootbox_02]\r\n" +
            "Ruby=100,1-2,1\r\n" +
            "SurtlingCore=25,1,1\r\n";

        /// <summary>
        /// Sound and visual effects are independent: either can be disabled or fail to resolve
        /// without affecting the other.
        /// </summary>
        private static void PlayOpenEffects(Player player)
        {
            if (player == null)
                return;

            PlayOpenSfx(player);
            PlayOpenVfx(player);
        }

        private static void PlayOpenSfx(Player player)
        {
            if (player == null)
                return;

            // The null check covers a call before Awake has bound the entry.
            if (CE_EnableOpenSfx == null || !CE_EnableOpenSfx.Value)
                return;

            string prefabName = CE_OpenSfxPrefab?.Value?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(prefabName))
                return;

            GameObject prefab = ResolveOpenSfxPrefab(prefabName);
            if (prefab == null)
                return;

            // Parented to the player with worldPositionStays false, so the local offset of one
            // unit up puts the effect at the player and it follows them.
            GameObject effectObject = UnityEngine.Object.Instantiate(prefab, player.transform, false);
            effectObject.transform.localPosition = new Vector3(0f, 1f, 0f);
            effectObject.transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// One cached prefab per effect kind, keyed by the configured name. Changing the name in
        /// config forces a fresh lookup. A failed lookup leaves the cache empty, so a missing
        /// prefab is looked up and warned about on every open.
        /// </summary>
        private static GameObject _cachedOpenSfxPrefab = null;
        private static string _cachedOpenSfxName = string.Empty;
        private static GameObject _cachedOpenVfxPrefab = null;
        private static string _cachedOpenVfxName = string.Empty;

        private static GameObject ResolveOpenSfxPrefab(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
                return null;
            // A hit needs both a live prefab and an ordinal name match, so after a config change
            // from "sound_open_01" to "sound_open_02" the old prefab is no longer returned.
            if (_cachedOpenSfxPrefab != null && string.Equals(_cachedOpenSfxName, prefabName, StringComparison.Ordinal))
                return _cachedOpenSfxPrefab;
            try
            {
                _cachedOpenSfxPrefab = ResolveRegisteredPrefab(prefabName);
                // The name is stored only alongside a found prefab; a miss clears it so the next
                // call retries.
                _cachedOpenSfxName = _cachedOpenSfxPrefab != null ? prefabName : string.Empty;
                return _cachedOpenSfxPrefab;
            }
            catch (Exception ex)
            {
                LootBoxLogger.LogWarning($"Failed to resolve LootBox open SFX prefab '{prefabName}': {ex}");
                _cachedOpenSfxPrefab = null;
                _cachedOpenSfxName = string.Empty;
                return null;
            }
        }

        private static void PlayOpenVfx(Player player)
        {
            if (player == null)
                return;

            if (CE_EnableOpenVfx == null || !CE_EnableOpenVfx.Value)
                return;

            string prefabName = CE_OpenVfxPrefab?.Value?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(prefabName))
                return;

            GameObject prefab = ResolveOpenVfxPrefab(prefabName);
            if (prefab == null)
                return;

            // Same placement as the sound effect: a child of the player, one unit above its
            // origin, with no rotation.
            GameObject effectObject = UnityEngine.Object.Instantiate(prefab, player.transform, false);
            effectObject.transform.localPosition = new Vector3(0f, 1f, 0f);
            effectObject.transform.localRotation = Quaternion.identity;
        }

        private static GameObject ResolveOpenVfxPrefab(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
                return null;
            // Same cache rule as the sound effect, tracked in its own pair of fields.
            if (_cachedOpenVfxPrefab != null && string.Equals(_cachedOpenVfxName, prefabName, StringComparison.Ordinal))
                return _cachedOpenVfxPrefab;
            try
            {
                _cachedOpenVfxPrefab = ResolveRegisteredPrefab(prefabName);
                _cachedOpenVfxName = _cachedOpenVfxPrefab != null ? prefabName : string.Empty;
                return _cachedOpenVfxPrefab;
            }
            catch (Exception ex)
            {
                LootBoxLogger.LogWarning($"Failed to resolve LootBox open VFX prefab '{prefabName}': {ex}");
                _cachedOpenVfxPrefab = null;
                _cachedOpenVfxName = string.Empty;
                return null;
            }
        }

        /// <summary>
        /// Effects must already be registered in the network scene. Without a ZNetScene instance
        /// this returns null quietly; an unknown name is logged. Unity's bool conversion also
        /// treats a destroyed object as missing.
        /// </summary>
        private static GameObject ResolveRegisteredPrefab(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
                return null;

            ZNetScene scene = ZNetScene.instance;
            if (scene == null)
                return null;

            GameObject prefab = scene.GetPrefab(prefabName);
            if (!prefab)
            {
                LootBoxLogger.LogWarning("LootBox effect prefab '" + prefabName + "' was not found in ZNetScene.");
                return null;
            }

            return prefab;
        }

        /// <summary>
        /// Compares object identity, not item equality, so a different stack of the same box
        /// elsewhere does not count as the hovered one.
        /// </summary>
        private static bool InventoryContainsItemReference(Inventory inv, ItemDrop.ItemData item)
        {
            if (inv == null || item == null)
                return false;

            List<ItemDrop.ItemData> all = inv.GetAllItems();
            for (int i = 0; i < all.Count; i++)
            {
                if (object.ReferenceEquals(all[i], item))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Removes exactly one box from the stack the player acted on, after checking that the
        /// stack is non-empty, that this exact object is in the inventory, and that its prefab is
        /// the box being opened. A stack of 3 drops to 2 and stays; a stack of 1 drops to 0 and is
        /// removed. Changed() runs in both cases so the inventory updates.
        /// </summary>
        private static bool TryConsumeValidatedHoveredItem(Inventory inv, ItemDrop.ItemData hovered, string expectedPrefabName)
        {
            if (inv == null || hovered == null)
                return false;

            if (hovered.m_stack <= 0)
                return false;

            if (!InventoryContainsItemReference(inv, hovered))
                return false;

            string hoveredPrefab = GetItemPrefabName(hovered);
            if (string.IsNullOrWhiteSpace(hoveredPrefab))
                return false;

            if (!string.Equals(hoveredPrefab, expectedPrefabName, StringComparison.Ordinal))
                return false;

            hovered.m_stack--;
            if (hovered.m_stack <= 0)
                inv.RemoveItem(hovered);

            inv.Changed();
            return true;
        }

        /// <summary>
        /// A reward that has passed its chance roll and been resolved against ObjectDB, but has no
        /// ItemData yet; Amount stays 0 until the amount roll sets it.
        /// </summary>
        private sealed class PendingReward
        {
            internal string PrefabName = string.Empty;
            internal int Amount;
            internal int Quality;
            internal int Variant;
            internal long CreatorId;
            internal string CreatorName = string.Empty;
        }

        /// <summary>
        /// Builds the ItemData from the Clone() of the prefab's template and sets it to the rolled
        /// stack, quality, variant, crafter and current world level. It returns null if the prefab
        /// or its ItemDrop cannot be found by name.
        /// </summary>
        private static ItemDrop.ItemData CreateRewardItemData(PendingReward reward)
        {
            if (reward == null || string.IsNullOrWhiteSpace(reward.PrefabName) || reward.Amount <= 0)
                return null;

            ObjectDB odb = ObjectDB.instance;
            if (odb == null)
                return null;

            GameObject prefab = odb.GetItemPrefab(reward.PrefabName);
            if (!prefab)
                return null;

            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            if (!drop)
                return null;

            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = reward.Amount;
            item.m_quality = reward.Quality;
            item.m_variant = reward.Variant;
            item.m_crafterID = reward.CreatorId;
            item.m_crafterName = reward.CreatorName;
            item.m_worldLevel = Game.m_worldLevel;

            return item;
        }

        /// <summary>
        /// Tries the inventory first; if AddItem fails, the stack is dropped one unit in front of
        /// and above the player. It returns true in both cases and false only for null or empty
        /// input.
        /// </summary>
        private static bool GiveOrDropPreparedReward(
            Player player,
            Inventory inventory,
            ItemDrop.ItemData itemData)
        {
            if (player == null || inventory == null || itemData == null || itemData.m_stack <= 0)
                return false;

            bool added = inventory.AddItem(itemData);
            if (!added && itemData.m_stack > 0)
            {
                Vector3 position = player.transform.position + player.transform.forward + Vector3.up;
                Quaternion rotation = player.transform.rotation;

                ItemDrop.DropItem(itemData, itemData.m_stack, position, rotation);
            }

            return true;
        }

        /// <summary>
        /// Resolves the item by the stable hash of its name and reads limits from the item's
        /// template. Quality is clamped to 1..maxQuality: a cfg quality of 5 on an item with max
        /// quality 4 becomes 4, and an item reporting max 0 is treated as max 1. Amount is left at
        /// 0 for the caller to roll.
        /// </summary>
        private static PendingReward BuildPendingRewardBase(Player player, LootRewardDefinition reward, ObjectDB odb)
        {
            GameObject itemPrefab = odb.GetItemPrefab(reward.item.GetStableHashCode());
            if (itemPrefab == null)
            {
                LootBoxLogger.LogWarning("LootBox reward item not found in ObjectDB: " + reward.item);
                return null;
            }

            ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
            if (itemDrop == null)
            {
                LootBoxLogger.LogWarning("LootBox reward prefab has no ItemDrop: " + reward.item);
                return null;
            }

            ItemDrop.ItemData shared = itemDrop.m_itemData;
            int qualityMax = Mathf.Max(1, shared.m_shared.m_maxQuality);
            int quality = Mathf.Clamp(Mathf.Max(1, reward.quality), 1, qualityMax);
            int variant = Mathf.Max(0, shared.m_variant);

            return new PendingReward
            {
                PrefabName = itemPrefab.name,
                Quality = quality,
                Variant = variant,
                CreatorId = player.GetPlayerID(),
                CreatorName = player.GetPlayerName()
            };
        }

        /// <summary>
        /// Resolves every reward of the box, then rolls chance and amount for each one that
        /// resolved. hasInvalidRewards marks a reward whose item or ItemDrop is missing.
        /// hasExecutableRewards marks that at least one reward resolved. It returns null only when
        /// the player, the definition or ObjectDB is missing, and an empty list when every roll
        /// missed.
        /// </summary>
        private static List<PendingReward> BuildPendingRewards(
            Player player,
            LootBoxDefinition definition,
            out bool hasExecutableRewards,
            out bool hasInvalidRewards)
        {
            hasExecutableRewards = false;
            hasInvalidRewards = false;

            if (player == null || definition == null)
                return null;

            ObjectDB odb = ObjectDB.instance;
            if (odb == null)
                return null;

            List<PendingReward> pendingRewards = new List<PendingReward>();

            foreach (LootRewardDefinition reward in definition.rewards)
            {
                // Every reward is resolved even if an earlier one failed, so each missing item
                // gets its own warning.
                PendingReward prepared = BuildPendingRewardBase(player, reward, odb);
                if (prepared == null)
                {
                    hasInvalidRewards = true;
                    continue;
                }

                // Set before the chance roll, so a box whose rolls all miss still counts as
                // executable and opens empty.
                hasExecutableRewards = true;

                // Chance is the 0..100 value from the cfg; a reward that misses its roll is
                // skipped without any message.
                if (!LootBox_Opening.RollChance(reward.chance))
                {
                    continue;
                }

                int amount = LootBox_Opening.RollAmount(reward.amount_min, reward.amount_max);
                if (amount < 1)
                {
                    continue;
                }

                prepared.Amount = amount;
                pendingRewards.Add(prepared);
            }

            return pendingRewards;
        }

        /// <summary>
        /// All or nothing: if any reward cannot be turned into an ItemData, the result is null and
        /// the open is aborted before the box is consumed.
        /// </summary>
        private static List<ItemDrop.ItemData> BuildPreparedRewardItems(
            List<PendingReward> pendingRewards,
            string prefabName)
        {
            if (pendingRewards == null)
                return null;

            List<ItemDrop.ItemData> preparedItems = new List<ItemDrop.ItemData>();

            foreach (PendingReward reward in pendingRewards)
            {
                if (reward == null || reward.Amount <= 0)
                    continue;

                ItemDrop.ItemData item = CreateRewardItemData(reward);
                if (item == null)
                {
                    LootBoxLogger.LogError("LootBox '" + prefabName + "' failed to prepare reward '" + reward.PrefabName + "' before consumption.");
                    return null;
                }

                preparedItems.Add(item);
            }

            return preparedItems;
        }

        /// <summary>
        /// Returns true when a box was consumed, even if no reward dropped, and false when nothing
        /// happened. Every check, roll and item build runs first; only then is one box taken from
        /// the stack and the items handed out. A cfg error or missing item therefore never costs
        /// the player a box.
        /// </summary>
        internal static bool TryOpenLootBox(Player player, Inventory inventory, ItemDrop.ItemData boxItem)
        {
            if (player == null || inventory == null || boxItem == null)
                return false;

            string prefabName = GetItemPrefabName(boxItem);
            if (string.IsNullOrWhiteSpace(prefabName))
                return false;

            // Only prefabs registered through RegisterLootBoxItem are openable; a cfg section for
            // any other prefab is ignored here.
            if (!IsRegisteredLootBox(prefabName))
                return false;

            if (!BoxDefinitions.TryGetValue(prefabName, out LootBoxDefinition definition) || definition == null)
            {
                LootBoxLogger.LogWarning("LootBox definition not found for registered prefab '" + prefabName + "'.");
                return false;
            }

            if (definition.rewards == null || definition.rewards.Count == 0)
            {
                LootBoxLogger.LogWarning("LootBox '" + prefabName + "' has no rewards configured.");
                return false;
            }

            if (ObjectDB.instance == null)
            {
                LootBoxLogger.LogWarning("ObjectDB.instance is null while trying to open lootbox.");
                return false;
            }

            List<PendingReward> pendingRewards = BuildPendingRewards(
                player,
                definition,
                out bool hasExecutableRewards,
                out bool hasInvalidRewards);

            if (pendingRewards == null)
            {
                LootBoxLogger.LogWarning("Failed to build pending rewards for lootbox '" + prefabName + "'.");
                return false;
            }

            // One unresolvable item cancels the whole box, even if its other rewards are valid.
            if (hasInvalidRewards)
            {
                LootBoxLogger.LogWarning("LootBox '" + prefabName + "' has invalid rewards configured. Opening cancelled.");
                return false;
            }

            if (!hasExecutableRewards)
            {
                LootBoxLogger.LogWarning("LootBox '" + prefabName + "' has no executable rewards. Opening cancelled.");
                return false;
            }

            // Items are built before consumption so a failure here leaves the box in the
            // inventory.
            List<ItemDrop.ItemData> preparedRewardItems = BuildPreparedRewardItems(pendingRewards, prefabName);
            if (preparedRewardItems == null)
                return false;

            // This can still fail, for example if the hovered stack left the inventory; the
            // prepared items are then discarded and nothing is granted.
            if (!TryConsumeValidatedHoveredItem(inventory, boxItem, prefabName))
                return false;

            bool granted = false;

            foreach (ItemDrop.ItemData itemData in preparedRewardItems)
            {
                // Defensive skip; BuildPreparedRewardItems only adds items with a positive stack.
                if (itemData == null || itemData.m_stack <= 0)
                    continue;

                if (!GiveOrDropPreparedReward(player, inventory, itemData))
                {
                    LootBoxLogger.LogError("LootBox '" + prefabName + "' failed to deliver prepared reward after consumption.");
                    return false;
                }

                granted = true;
            }

            // Effects and the localized opened message play whether or not any reward dropped.
            PlayOpenEffects(player);
            player.Message(MessageHud.MessageType.Center, "$lootbox_msg_opened");
            if (!granted)
                LootBoxLogger.LogInfo("LootBox '" + prefabName + "' opened and yielded no rewards.");

            return true;
        }

        /// <summary>
        /// Filled by RegisterLootBoxItem; the set gates opening, and the map gives
        /// ApplyLoadedBoxDefinitions the ItemDrop to adjust.
        /// </summary>
        internal static readonly HashSet<string> RegisteredLootBoxPrefabs = new HashSet<string>(StringComparer.Ordinal);
        internal static readonly Dictionary<string, ItemDrop> RegisteredLootBoxItems = new Dictionary<string, ItemDrop>(StringComparer.Ordinal);

        /// <summary>
        /// Records an item as an openable box and applies the fixed stack size to its shared data.
        /// A prefab without an ItemDrop is logged and skipped. Registering the same name again
        /// replaces the stored ItemDrop.
        /// </summary>
        internal static void RegisterLootBoxItem(ItemManager.Item item)
        {
            if (item?.Prefab == null)
                return;

            ItemDrop itemDrop = item.Prefab.GetComponent<ItemDrop>();
            if (itemDrop == null)
            {
                LootBoxLogger.LogWarning("LootBox prefab '" + item.Prefab.name + "' has no ItemDrop component.");
                return;
            }

            string prefabName = item.Prefab.name;
            if (string.IsNullOrWhiteSpace(prefabName))
                return;

            RegisteredLootBoxPrefabs.Add(prefabName);
            RegisteredLootBoxItems[prefabName] = itemDrop;

            itemDrop.m_itemData.m_shared.m_maxStackSize = GlobalLootBoxStack;
        }

        /// <summary>
        /// For every defined box, sets the max stack size on the registered ItemDrop and, when
        /// ObjectDB exists, on the ObjectDB prefab of the same name. A definition with no
        /// registered prefab only gets a warning; it stays in BoxDefinitions, but TryOpenLootBox
        /// will not open it.
        /// </summary>
        internal static void ApplyLoadedBoxDefinitions()
        {
            foreach (KeyValuePair<string, LootBoxDefinition> kv in BoxDefinitions)
            {
                string prefab = kv.Key;

                if (RegisteredLootBoxItems.TryGetValue(prefab, out ItemDrop itemDrop) && itemDrop != null)
                {
                    itemDrop.m_itemData.m_shared.m_maxStackSize = GlobalLootBoxStack;
                }
                else
                {
                    LootBoxLogger.LogWarning("LootBox definition references unregistered prefab: " + prefab);
                }
                
                // Read on each pass because this runs before ObjectDB exists, in which case only
                // the registered ItemDrops are updated.
                ObjectDB odb = ObjectDB.instance;
                if (odb == null) continue;

                GameObject itemPrefab = odb.GetItemPrefab(prefab);
                if (!itemPrefab)
                {
                    continue;
                }

                ItemDrop drop = itemPrefab.GetComponent<ItemDrop>();
                if (drop == null)
                {
                    continue;
                }

                drop.m_itemData.m_shared.m_maxStackSize = GlobalLootBoxStack;
            }
        }

        /// <summary>
        /// Ordinal match, so the name from GetItemPrefabName must match the registered prefab name
        /// exactly.
        /// </summary>
        internal static bool IsRegisteredLootBox(string prefabName)
            => !string.IsNullOrWhiteSpace(prefabName) && RegisteredLootBoxPrefabs.Contains(prefabName);

        /// <summary>
        /// Prefers Utils.GetPrefabName, which turns an instance name into its prefab name, and
        /// falls back to the raw name. An item without a drop prefab yields an empty string, which
        /// every caller treats as not a box.
        /// </summary>
        internal static string GetItemPrefabName(ItemDrop.ItemData item)
        {
            if (item?.m_dropPrefab != null)
            {
                string cleaned = Utils.GetPrefabName(item.m_dropPrefab);
                if (!string.IsNullOrWhiteSpace(cleaned))
                    return cleaned;
            }

            if (item?.m_dropPrefab != null && !string.IsNullOrWhiteSpace(item.m_dropPrefab.name))
                return item.m_dropPrefab.name;

            return string.Empty;
        }

        /// <summary>
        /// A subfolder named after the mod inside the BepInEx config folder; only the server reads
        /// or writes it.
        /// </summary>
        internal static string LootBoxConfigDirectory => Path.Combine(Paths.ConfigPath, ModName);

        /// <summary>
        /// Assigned in Awake; every static method logs through it, so it must be set before any of
        /// them run.
        /// </summary>
        internal static ManualLogSource LootBoxLogger = null;

        internal static ConfigEntry<bool> CE_EnableOpenSfx = null;
        internal static ConfigEntry<string> CE_OpenSfxPrefab = null;
        internal static ConfigEntry<bool> CE_EnableOpenVfx = null;
        internal static ConfigEntry<string> CE_OpenVfxPrefab = null;

        /// <summary>
        /// Localization loads and the logger is assigned even on a repeated Awake; the rest runs
        /// once. SetupServerSync must precede the config() calls so each entry is added to
        /// ConfigSync. Items and effects are registered before PatchAll, so the ZNet and ObjectDB
        /// hooks find them in place.
        /// </summary>
        private void Awake()
        {
            LocalizationManager.Localizer.Load();

            LootBoxLogger = Logger;

            if (_bootstrapped)
                return;

            _bootstrapped = true;

            SetupServerSync();

            CE_EnableOpenSfx = config("02 - Sound Effects", "EnableOpenSfx", true,
                "Enable opening sound for lootboxes.");
            CE_OpenSfxPrefab = config("02 - Sound Effects", "OpenSfxPrefab", "sound_open_01",
                "Global lootbox opening sound prefab name. Valid options: sound_open_01, sound_open_02, sound_open_03, sound_open_04, sound_open_05.");

            CE_EnableOpenVfx = config("03 - Visual Effects", "EnableOpenVfx", true,
                "Enable opening visual effect for lootboxes.");
            CE_OpenVfxPrefab = config("03 - Visual Effects", "OpenVfxPrefab", "gold_effect",
                "Global lootbox opening visual effect prefab name. Valid options: gold_effect, blue_effect, green_effect, purple_effect.");

            LootBox_Registry.RegisterLootBoxes();
            Effect_Registry.RegisterEffects();

            _harmony.PatchAll();
        }

        /// <summary>
        /// Creates ConfigSync, the lock entry and the synced cfg value. Saving is paused while
        /// entries are bound and turned back on in finally, even after an error. The file is
        /// written only if setup succeeded and this process is already a server.
        /// </summary>
        public void SetupServerSync()
        {
            bool initialized = false;

            try
            {
                Config.SaveOnConfigSet = false;

                // Current and minimum version are both this plugin's version, so ServerSync's
                // version check requires peers to run at least this version.
                ConfigSync = new ConfigSync(Info.Metadata.GUID)
                {
                    DisplayName = Info.Metadata.Name,
                    CurrentVersion = Info.Metadata.Version.ToString(),
                    MinimumRequiredVersion = Info.Metadata.Version.ToString()
                };

                _serverConfigLocked = Config.Bind("01 - General", "LockConfiguration", true,
                    new ConfigDescription("If true, the server locks synchronized configs.", null,
                        new ConfigurationManagerAttributes { Browsable = false }));
                ConfigSync.AddLockingConfigEntry(_serverConfigLocked);

                InitializeCfgSync();
                initialized = true;
            }
            catch (Exception ex)
            {
                LootBoxLogger.LogError($"Failed to initialize LootBox sync: {ex}");
            }
            finally
            {
                Config.SaveOnConfigSet = true;
                if (initialized && ZNet.instance != null && ZNet.instance.IsServer())
                    Config.Save();
            }
        }

        /// <summary>
        /// Binds an entry with a note on whether it is synced and registers it with ConfigSync when
        /// that exists. A sync failure is logged and the local entry is still returned, so the
        /// setting keeps working unsynced.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true)
        {
            ConfigDescription extendedDescription = new ConfigDescription(
                description + (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"));
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);

            try
            {
                SyncedConfigEntry<T> syncedConfigEntry = ConfigSync?.AddConfigEntry(configEntry);
                if (syncedConfigEntry != null)
                    syncedConfigEntry.SynchronizedConfig = synchronizedSetting;
            }
            catch (Exception ex)
            {
                LootBoxLogger.LogError($"Failed to sync config entry '{group}/{name}': {ex}");
            }

            return configEntry;
        }

        /// <summary>
        /// ServerSync's view of whether the server counts this client as admin; it only decides
        /// whether to send the reload RPC, and the server checks admin status again.
        /// </summary>
        public static bool IsLocalPlayerAdmin()
        {
            return ConfigSync != null && ConfigSync.IsAdmin;
        }

        /// <summary>
        /// Server-only first load at world start: ensures the folder and a default file exist, then
        /// reads, parses and syncs. The flag is set before the load, so a failure is not retried by
        /// this path; lootbox_reload or the RPC can load again.
        /// </summary>
        internal static void TryInitializeCfgAuthority()
        {
            if (_authorityCfgInitialized)
                return;

            if (!IsCfgAuthority())
                return;

            if (SyncedCfgData == null)
                return;

            _authorityCfgInitialized = true;

            EnsureLootBoxConfigDirectoryExists();
            EnsureDefaultCfgExists();
            ReloadCfgFromDiskAndSync();
        }

        /// <summary>
        /// Server-only reload from disk. Files are read and parsed before anything changes, so a
        /// broken file throws and leaves both the definitions and the synced texts as they were. On
        /// success the local definitions are replaced, and the raw texts, not the parsed boxes, are
        /// pushed so every client parses the same input.
        /// </summary>
        internal static void ReloadCfgFromDiskAndSync()
        {
            if (!IsCfgAuthority())
                return;

            EnsureLootBoxConfigDirectoryExists();
            // Recreates the default file if every cfg file was removed since the last load.
            EnsureDefaultCfgExists();

            Dictionary<string, string> cfgSources = ReadCfgFilesFromDisk();
            Dictionary<string, LootBoxDefinition> parsed = ParseCfgSources(cfgSources);

            if (SyncedCfgData == null)
                return;

            BoxDefinitions.Clear();
            foreach (KeyValuePair<string, LootBoxDefinition> kv in parsed)
                BoxDefinitions[kv.Key] = kv.Value;

            SyncedCfgData.AssignLocalValue(cfgSources);
            ApplyLoadedBoxDefinitions();
            LootBoxTooltipBuilder.ClearItemNameCache();
        }

        /// <summary>
        /// Handler path for synced changes, mainly on clients. A parse error is logged and the
        /// previous definitions stay, because clearing happens only after a successful parse.
        /// </summary>
        internal static void ApplySyncedCfgSnapshot()
        {
            if (SyncedCfgData == null)
            {
                BoxDefinitions.Clear();
                LootBoxTooltipBuilder.ClearItemNameCache();
                return;
            }

            try
            {
                Dictionary<string, LootBoxDefinition> parsed = ParseCfgSources(SyncedCfgData.Value);

                BoxDefinitions.Clear();
                foreach (KeyValuePair<string, LootBoxDefinition> kv in parsed)
                    BoxDefinitions[kv.Key] = kv.Value;

                ApplyLoadedBoxDefinitions();
                LootBoxTooltipBuilder.ClearItemNameCache();
            }
            catch (Exception ex)
            {
                LootBoxLogger.LogError($"Failed to apply synced LootBox CFG snapshot. Keeping current definitions. {ex}");
            }
        }

        /// <summary>
        /// File access and reload authority belong to whichever process ZNet reports as the server.
        /// </summary>
        private static bool IsCfgAuthority()
        {
            return ZNet.instance != null && ZNet.instance.IsServer();
        }

        /// <summary>
        /// True for any non-server process with a ZNet; it does not check the connection state.
        /// </summary>
        internal static bool IsRemoteClientConnected()
        {
            return ZNet.instance != null && !ZNet.instance.IsServer();
        }

        /// <summary>
        /// Creates the synced value under the identifier "LootBox cfg", which must be identical on
        /// server and clients for ServerSync to pair them. Each received snapshot then runs through
        /// OnSyncedCfgChanged.
        /// </summary>
        internal static void InitializeCfgSync()
        {
            if (_cfgSyncInitialized)
                return;

            if (ConfigSync == null)
                return;

            _cfgSyncInitialized = true;

            SyncedCfgData = new CustomSyncedValue<Dictionary<string, string>>(
                ConfigSync,
                "LootBox cfg");

            SyncedCfgData.ValueChanged += OnSyncedCfgChanged;
        }

        /// <summary>
        /// Registered on server and clients alike; only the server's handler acts. It needs
        /// ZRoutedRpc.instance, which is why the ZNet start hook calls it.
        /// </summary>
        internal static void RegisterCfgRpc()
        {
            if (_cfgRpcRegistered)
                return;

            if (ZRoutedRpc.instance == null)
                return;

            _cfgRpcRegistered = true;

            ZRoutedRpc.instance.Register<ZPackage>(
                RpcReloadCfgRequest,
                RPC_ReloadCfgRequest);
        }

        /// <summary>
        /// Server-side handler for a client's reload request. The package carries no data; the
        /// sender is resolved to a peer and must be on the server's admin list. Reload errors are
        /// logged on the server and not reported back to the client.
        /// </summary>
        private static void RPC_ReloadCfgRequest(long sender, ZPackage pkg)
        {
            if (!IsCfgAuthority())
                return;

            ZNetPeer peer = ZNet.instance?.GetPeer(sender);
            if (peer == null)
                return;

            if (!IsPeerAdmin(peer))
            {
                LootBoxLogger.LogWarning($"LootBox reload denied for non-admin sender {sender}.");
                return;
            }

            try
            {
                ReloadCfgFromDiskAndSync();
                LootBoxLogger.LogInfo($"LootBox CFG reloaded by admin sender {sender}.");
            }
            catch (Exception ex)
            {
                LootBoxLogger.LogError($"Failed to reload LootBox CFG from RPC: {ex}");
            }
        }

        /// <summary>
        /// Reads the peer's host name from its socket and looks it up in the server's admin list.
        /// Any missing piece or exception counts as not admin.
        /// </summary>
        internal static bool IsPeerAdmin(ZNetPeer peer)
        {
            if (peer == null || peer.m_rpc == null)
                return false;

            try
            {
                ISocket socket = peer.m_rpc.GetSocket();
                if (socket == null)
                    return false;

                // For remote steam/socket peers this is the safe path because it avoids
                // the ZNetPeer.IsReady()->SendMessage path used by Peer.RemoteTag.
                string hostName = socket.GetHostName();
                if (string.IsNullOrWhiteSpace(hostName))
                    return false;

                return ZNet.instance != null && ZNet.instance.ListContainsId(ZNet.instance.m_adminList, hostName);
            }
            catch (Exception ex)
            {
                LootBoxLogger.LogError($"Failed to evaluate peer admin state: {ex}");
                return false;
            }
        }

        private static void OnSyncedCfgChanged()
        {
            ApplySyncedCfgSnapshot();
        }

        /// <summary>
        /// Server-only; the directory is needed before GetFiles and WriteAllText.
        /// </summary>
        private static void EnsureLootBoxConfigDirectoryExists()
        {
            if (!IsCfgAuthority())
                return;

            if (!Directory.Exists(LootBoxConfigDirectory))
                Directory.CreateDirectory(LootBoxConfigDirectory);
        }

        /// <summary>
        /// Checks only files matching the cfg pattern, so a folder holding other files still gets
        /// the default file.
        /// </summary>
        private static void EnsureDefaultCfgExists()
        {
            if (!IsCfgAuthority())
                return;

            string[] files = Directory.GetFiles(LootBoxConfigDirectory, CfgSearchPattern, SearchOption.TopDirectoryOnly);
            if (files.Length > 0)
                return;

            string defaultPath = Path.Combine(LootBoxConfigDirectory, DefaultCfgFileName);
            File.WriteAllText(defaultPath, GetDefaultLootBoxCfg());
        }

        /// <summary>
        /// Maps each file name, without its directory, to its full text; these names become the
        /// keys clients receive.
        /// </summary>
        private static Dictionary<string, string> ReadCfgFilesFromDisk()
        {
            Dictionary<string, string> result =
                new Dictionary<string, string>(StringComparer.Ordinal);

            if (!IsCfgAuthority())
                return result;

            string[] files = Directory.GetFiles(
                    LootBoxConfigDirectory,
                    CfgSearchPattern,
                    SearchOption.TopDirectoryOnly)
                .OrderBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                string text = File.ReadAllText(file);
                result[fileName] = text;
            }

            return result;
        }

        // The world's network starts: the server loads the cfg files and syncs them. A broken cfg
        // must not stop the world from starting.
        [HarmonyPatch(typeof(ZNet), "Awake")]
        private static class ZNet_Awake_Patch
        {
            /// <summary>
            /// The RPC is registered outside the try, so a broken cfg still leaves admins able to
            /// request a reload later.
            /// </summary>
            private static void Postfix()
            {
                RegisterCfgRpc();
                try
                {
                    TryInitializeCfgAuthority();
                }
                catch (Exception ex)
                {
                    LootBoxLogger.LogError($"Failed to load LootBox CFG at world start: {ex}");
                }
            }
        }

        // Each new ObjectDB gets the definitions applied to its prefabs.
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDB_Awake_Patch
        {
            /// <summary>
            /// Reapplies from the synced snapshot, not from disk, so clients and server use the
            /// same parsed text.
            /// </summary>
            private static void Postfix() => LoadLootBoxDefinitions();
        }

        [HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
        private static class Terminal_InitTerminal_Patch
        {
            /// <summary>
            /// Adds lootbox_reload each time the terminal initialises. On the server it reloads at
            /// once and prints the result. On a client it checks admin status and sends the RPC,
            /// printing only that the request was sent. In any other state, such as no ZNet, the
            /// command does nothing.
            /// </summary>
            private static void Postfix()
            {
                new Terminal.ConsoleCommand("lootbox_reload", "Reloads the LootBox cfg files and syncs them to clients.", args =>
                {
                    if (IsCfgAuthority())
                    {
                        try
                        {
                            ReloadCfgFromDiskAndSync();
                            args.Context.AddString("LootBox CFG reloaded.");
                        }
                        catch (Exception ex)
                        {
                            LootBoxLogger.LogError($"Failed to reload LootBox CFG from console: {ex}");
                            args.Context.AddString("LootBox CFG reload failed: " + ex.Message);
                        }
                    }
                    else if (IsRemoteClientConnected())
                    {
                        // Only the server reads the files; it checks the sender against its own
                        // admin list.
                        if (!IsLocalPlayerAdmin())
                        {
                            args.Context.AddString("lootbox_reload is for admins only.");
                            return;
                        }

                        // Sends an empty package to the server peer; the server resolves the
                        // sender and checks admin rights itself.
                        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), RpcReloadCfgRequest, new ZPackage());
                        args.Context.AddString("LootBox CFG reload requested from the server.");
                    }
                });
            }
        }
    }
}
