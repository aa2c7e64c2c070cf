using System.Collections.Generic;

namespace LootBox
{
    internal class LootBoxDefinition
    {
        public string prefab;

        // Made with the box, since the parser adds rewards right after reading the section header.
        public List<LootRewardDefinition> rewards = new List<LootRewardDefinition>();
    }

    internal class LootRewardDefinition
    {
        public string item;
        public float chance;
        public int amount_min;
        public int amount_max;
        public int quality;
    }
}
