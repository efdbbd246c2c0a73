// Stand-in for R2API (modding API for the game): ItemDisplayRuleDict, an item's display rules
// per character model name, with default rules for the models it does not name. Not the real
// library (see README).
using System.Collections.Generic;
using System.Linq;
using RoR2;

namespace R2API
{
    public class ItemDisplayRuleDict
    {
        readonly Dictionary<string, ItemDisplayRule[]> rules = new Dictionary<string, ItemDisplayRule[]>();

        /// <summary>The rules for a model that has no entry of its own.</summary>
        public ItemDisplayRule[] DefaultRules { get; private set; }

        public ItemDisplayRuleDict(params ItemDisplayRule[] defaultRules)
        {
            DefaultRules = defaultRules ?? new ItemDisplayRule[0];
        }

        /// <summary>Adds rules for a model; rules added again for the same name are appended.</summary>
        public void Add(string bodyPrefabName, params ItemDisplayRule[] itemDisplayRules)
        {
            itemDisplayRules = itemDisplayRules ?? new ItemDisplayRule[0];
            rules[bodyPrefabName] = rules.TryGetValue(bodyPrefabName, out var existing) ? existing.Concat(itemDisplayRules).ToArray() : itemDisplayRules;
        }

        /// <summary>The model's rules, or DefaultRules when it has none.</summary>
        public ItemDisplayRule[] this[string bodyPrefabName]
        {
            get => rules.TryGetValue(bodyPrefabName, out var found) ? found : DefaultRules;
            set => rules[bodyPrefabName] = value;
        }
    }
}
