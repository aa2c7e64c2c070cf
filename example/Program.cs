// The start: does the game's part for LootBox and no more. It loads the plugin as BepInEx does,
// starts a world as server with a local player, then takes lines from standard input (README.md).
using System;
using System.IO;
using System.Linq;
using BepInEx;
using LootBox;
using UnityEngine;

/// <summary>
/// Boot must run once before Run, since it fills the static Player and Terminal that Run reads and
/// wakes the game singletons that Run reaches through their instance fields.
/// </summary>
public static class GameHost
{
    public static Player Player;
    public static Terminal Terminal;
    /// <summary>
    /// Peer ids begin at 2 because the stubbed ZRoutedRpc takes 1 as this server's own id and
    /// delivers calls to it locally; the first connect gets 2, the next 3.
    /// </summary>
    private static long nextPeerId = 2;

    public static void Boot(string gameDir)
    {
        // Set before the plugin exists, because BaseUnityPlugin's constructor, run inside
        // AddComponent, builds the cfg path from it.
        Paths.ConfigPath = Path.Combine(gameDir, "BepInEx", "config");
        // Added ahead of ZNetScene and ObjectDB, whose Awake is where ItemManager appends its
        // registered prefabs; anything registered after they wake would not reach them.
        new GameObject("BepInEx_Manager").AddComponent<LootBoxPlugin>();

        GameObject main = new GameObject("_GameMain");
        main.AddComponent<ZNetScene>();
        ObjectDB objectDB = main.AddComponent<ObjectDB>();
        foreach (string name in new[] { "Coins", "Amber", "Ruby", "SurtlingCore", "SwordIron" })
        {
            ItemDrop item = new GameObject(name).AddComponent<ItemDrop>();
            item.m_itemData.m_dropPrefab = item.gameObject;
            item.m_itemData.m_shared.m_name = name;
            // These limits decide how AddItem splits a give: SwordIron takes one slot per sword,
            // Coins stack to 999 and the rest to 50.
            item.m_itemData.m_shared.m_maxStackSize = name == "SwordIron" ? 1 : name == "Coins" ? 999 : 50;
            item.m_itemData.m_shared.m_maxQuality = name == "SwordIron" ? 4 : 1;
            objectDB.m_items.Add(item.gameObject);
            // Added to both lists directly, because ZNetScene and ObjectDB have already woken.
            ZNetScene.instance.m_prefabs.Add(item.gameObject);
        }
        // ZNet's Awake creates ZRoutedRpc.instance as a server, since m_isServer is true unless it
        // is changed first.
        main.AddComponent<ZNet>();
        Terminal = main.AddComponent<Terminal>();

        Player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.m_playerID = 1;
        Player.m_playerName = "Viking";
        // 8 by 1 gives 8 slots, so give Coins 9000 fills 8 stacks of 999 and reports 1008 not
        // given.
        Player.m_inventory = new Inventory("Inventory", 8, 1);
    }

    public static void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Inventory inventory = Player.GetInventory();
        // Null when there is no second word or no item with that prefab name; when several stacks
        // share the name, the first one is used.
        ItemDrop.ItemData first = inventory.GetAllItems().FirstOrDefault(i => words.Length > 1 && i.m_dropPrefab.name == words[1]);
        switch (words.FirstOrDefault())
        {
            case "give":
                GameObject prefab = ObjectDB.instance.GetItemPrefab(words[1]);
                if (!prefab)
                {
                    Console.WriteLine("No item " + words[1]);
                    break;
                }
                ItemDrop.ItemData given = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
                given.m_stack = words.Length > 2 ? int.Parse(words[2]) : 1;
                if (!inventory.AddItem(given))
                    Console.WriteLine($"Inventory full: {given.m_stack} {words[1]} not given");
                break;
            // Comes before the plain use and tooltip cases because the first matching case wins,
            // so a missing item is reported instead of being passed on as null.
            case "use" or "tooltip" when first == null:
                Console.WriteLine("No " + words.ElementAtOrDefault(1) + " in the inventory");
                break;
            case "use":
                // Goes through Humanoid.UseItem, where LootBox_Opening's prefix opens a registered
                // box for the local player and skips the game's own use.
                Player.UseItem(inventory, first, true);
                break;
            case "tooltip":
                Console.WriteLine(ItemDrop.ItemData.GetTooltip(first, first.m_quality, false, Game.m_worldLevel));
                break;
            case "connect":
                ZNetPeer peer = new ZNetPeer { m_uid = nextPeerId++, m_rpc = new ZRpc(new PeerSocket(words[1])) };
                ZNet.instance.m_peers.Add(peer);
                if (words.ElementAtOrDefault(2) == "admin")
                    ZNet.instance.m_adminList.Add(words[1]);
                Console.WriteLine($"{words[1]} joined as peer {peer.m_uid}");
                break;
            case "request":
                ZNetPeer sender = ZNet.instance.m_peers.FirstOrDefault(p => p.m_rpc.GetSocket().GetHostName() == words[1]);
                // A name that no peer has sends sender id 0; Receive does nothing when no handler
                // is registered under the method name.
                ZRoutedRpc.instance.Receive(sender?.m_uid ?? 0, "LootBox_ReloadCfgRequest", new ZPackage());
                break;
            case "inventory":
                break;
            default:
                Terminal.TryRunCommand(line);
                break;
        }

        // What the player sees after the line: effects end, drops lie in the world.
        while (Player.transform.childCount > 0)
        {
            Transform effect = Player.transform.GetChild(0);
            Console.WriteLine("Effect: " + effect.gameObject.name);
            // Detaching removes the child from the player's list, which is what lets the loop end.
            effect.SetParent(null);
        }
        foreach (ItemDrop drop in ItemDrop.s_instances)
            Console.WriteLine($"Dropped: {drop.m_itemData.m_stack} {Utils.GetPrefabName(drop.gameObject)}");
        // Cleared so that each drop is reported only once.
        ItemDrop.s_instances.Clear();
        Console.WriteLine("Inventory: " + string.Join(", ", inventory.GetAllItems().Select(i =>
            $"{i.m_stack} {i.m_dropPrefab.name}" + (i.m_quality > 1 ? $" (quality {i.m_quality})" : ""))));
    }

    public static void Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("Usage: dotnet run --project example -- GAME_DIR");
            return;
        }
        Boot(args[0]);
        Console.WriteLine("World started. Lines: give ITEM [N], use ITEM, tooltip ITEM, connect NAME [admin], request NAME, inventory, or a console command.");
        string line;
        // The loop ends when standard input closes and ReadLine returns null; skipping blank lines
        // also means Run always gets at least one word.
        while ((line = Console.ReadLine()) != null)
            if (!string.IsNullOrWhiteSpace(line))
                Run(line);
    }
}
