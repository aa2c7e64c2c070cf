// Stand-in for the game Valheim, which cannot be had here: the types in its global namespace with
// only the members that LootBox and its host call. What the plugin patches is NoInlining, so that
// the JIT cannot inline it past the patch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    // FNV-1a: the same number for the same name in every process.
    public static int GetStableHashCode(this string text)
    {
        uint hash = 2166136261;
        foreach (char c in text)
            hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        return name.EndsWith("(Clone)") ? name[..^"(Clone)".Length] : name;
    }
}

public static class Game
{
    public static int m_worldLevel;
}

public class Localization
{
    private readonly Dictionary<string, string> m_translations = new();

    public static Localization instance { get; } = new Localization();

    public void AddWord(string key, string value) => m_translations[key] = value;

    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public class ItemDrop : MonoBehaviour
{
    // What lies in the world, for the host to list.
    public static readonly List<ItemDrop> s_instances = new();

    public ItemData m_itemData = new ItemData();

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        // The drop is a blank object rather than a copy of the prefab as in the game; only its
        // name ends in (Clone) as the game's does.
        ItemDrop drop = new GameObject(item.m_dropPrefab.name + "(Clone)").AddComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        drop.transform.position = position;
        drop.transform.rotation = rotation;
        s_instances.Add(drop);
        return drop;
    }

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public long m_crafterID;
        public string m_crafterName = string.Empty;
        public int m_worldLevel;

        // The shared data stays shared between the copies, as in the game.
        public ItemData Clone() => (ItemData)MemberwiseClone();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1)
            => Localization.instance.Localize(item.m_shared.m_name);

        public class SharedData
        {
            public string m_name = string.Empty;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_slots;

    /// <summary>
    /// Only the slot count is kept; in the game each item sits at a grid position within the given
    /// width and height.
    /// </summary>
    public Inventory(string name, int width, int height) => m_slots = width * height;

    public Action m_onChanged;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    // Fills the stacks of the same item and quality first, then free slots. What did not fit stays
    // in item.m_stack.
    public bool AddItem(ItemDrop.ItemData item)
    {
        foreach (ItemDrop.ItemData stack in m_inventory.Where(i => i.m_dropPrefab.name == item.m_dropPrefab.name && i.m_quality == item.m_quality))
        {
            int taken = Math.Min(item.m_stack, stack.m_shared.m_maxStackSize - stack.m_stack);
            if (taken > 0)
            {
                stack.m_stack += taken;
                item.m_stack -= taken;
            }
        }
        while (item.m_stack > 0 && m_inventory.Count < m_slots)
        {
            ItemDrop.ItemData stack = item.Clone();
            stack.m_stack = Math.Min(item.m_stack, item.m_shared.m_maxStackSize);
            item.m_stack -= stack.m_stack;
            m_inventory.Add(stack);
        }
        Changed();
        return item.m_stack == 0;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = m_inventory.Remove(item);
        Changed();
        return removed;
    }

    public void Changed() => m_onChanged?.Invoke();
}

public class Humanoid : MonoBehaviour
{
    public Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;

    // The game's own use (equip, eat, ...) is not stood in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public long m_playerID;
    public string m_playerName = string.Empty;

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;

    // The message HUD is this console.
    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine($"[{type} message] {Localization.instance.Localize(msg)}");
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i.name == name);

    public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(i => i.name.GetStableHashCode() == hash);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);
}

public class ZPackage
{
}

public interface ISocket
{
    string GetHostName();
}

// A peer's connection as the host makes it; its host name is the id that the admin list holds.
public class PeerSocket : ISocket
{
    private readonly string m_hostName;

    public PeerSocket(string hostName) => m_hostName = hostName;

    public string GetHostName() => m_hostName;
}

public class ZRpc
{
    private readonly ISocket m_socket;

    public ZRpc(ISocket socket) => m_socket = socket;

    public ISocket GetSocket() => m_socket;
}

public class ZNetPeer
{
    public long m_uid;
    public ZRpc m_rpc;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    // Set by the host before the world starts.
    public static bool m_isServer = true;

    public List<ZNetPeer> m_peers = new();
    public List<string> m_adminList = new();

    private void Awake()
    {
        instance = this;
        ZRoutedRpc.instance = new ZRoutedRpc(m_isServer);
    }

    public bool IsServer() => m_isServer;

    public ZNetPeer GetPeer(long uid) => m_peers.FirstOrDefault(p => p.m_uid == uid);

    public bool ListContainsId(List<string> list, string id) => list.Contains(id);
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;

    private readonly Dictionary<string, Action<long, object[]>> m_functions = new();
    private readonly bool m_server;
    private readonly long m_id = 1;

    public ZRoutedRpc(bool server) => m_server = server;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, parameters) => f(sender, (T)parameters[0]);

    // A client's only peer is its server.
    public long GetServerPeerID() => m_server ? m_id : ZNet.instance.m_peers.First().m_uid;

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        // Only a call addressed to this peer's own id runs here, and any other id, including 0, is
        // only printed; in the game, target 0 goes to every peer and runs on the sender too.
        if (targetPeerID == m_id)
            Receive(m_id, methodName, parameters);
        else
            Console.WriteLine($"[network] {methodName} sent to peer {targetPeerID}");
    }

    // A routed call that arrives from a peer; the host delivers it.
    public void Receive(long senderPeerID, string methodName, params object[] parameters)
    {
        if (m_functions.TryGetValue(methodName, out Action<long, object[]> function))
            function(senderPeerID, parameters);
    }
}

public class Terminal : MonoBehaviour
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    private void Awake() => InitTerminal();

    // Where the game makes its console commands; they are not stood in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitTerminal()
    {
    }

    public void TryRunCommand(string text)
    {
        string[] args = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length > 0 && commands.TryGetValue(args[0].ToLowerInvariant(), out ConsoleCommand command))
            command.RunAction(new ConsoleEventArgs { Args = args, Context = this });
        else
            AddString("Unknown command " + text);
    }

    // The console's window is this console.
    public void AddString(string text) => Console.WriteLine("[console] " + text);

    public class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;
    }

    public class ConsoleCommand
    {
        private readonly ConsoleEvent action;

        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            this.action = action;
            commands[command.ToLowerInvariant()] = this;
        }

        public void RunAction(ConsoleEventArgs args) => action(args);
    }
}
