// Stand-in for ItemManager, the library that Valheim plugins compile in to add prefabs from their
// asset bundles. The bundle "rd_box" is art that this project does not have: each prefab asked of it
// is a blank GameObject of that name. As in the game, what is registered joins ObjectDB and ZNetScene
// when they wake.
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ItemManager
{
    public enum Configurability
    {
        Disabled = 0
    }

    public class Item
    {
        public Item(string assetBundleFileName, string prefabName)
        {
            Prefab = PrefabManager.RegisterPrefab(assetBundleFileName, prefabName, true);
            ItemDrop itemDrop = Prefab.AddComponent<ItemDrop>();
            itemDrop.m_itemData.m_dropPrefab = Prefab;
            itemDrop.m_itemData.m_shared.m_name = prefabName;
        }

        public GameObject Prefab { get; }
        public Configurability Configurable { get; set; }
    }

    public static class PrefabManager
    {
        private static readonly List<GameObject> ZNetScenePrefabs = new();
        private static readonly List<GameObject> ObjectDBPrefabs = new();

        static PrefabManager()
        {
            Harmony harmony = new Harmony("ItemManager");
            harmony.Patch(AccessTools.DeclaredMethod(typeof(ZNetScene), "Awake"), postfix: new HarmonyMethod(typeof(PrefabManager), nameof(Patch_ZNetSceneAwake)));
            harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "Awake"), postfix: new HarmonyMethod(typeof(PrefabManager), nameof(Patch_ObjectDBAwake)));
        }

        public static GameObject RegisterPrefab(string assetBundleFileName, string prefabName, bool addToObjectDb = false)
        {
            GameObject prefab = new GameObject(prefabName);
            ZNetScenePrefabs.Add(prefab);
            if (addToObjectDb)
                ObjectDBPrefabs.Add(prefab);
            return prefab;
        }

        private static void Patch_ZNetSceneAwake(ZNetScene __instance) => __instance.m_prefabs.AddRange(ZNetScenePrefabs);

        private static void Patch_ObjectDBAwake(ObjectDB __instance) => __instance.m_items.AddRange(ObjectDBPrefabs);
    }
}
